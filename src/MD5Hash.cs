/*
 * Builds lowercase hex MD5 digests of strings, char arrays and byte arrays, and signs request
 * parameters by hashing them sorted by key with a secret appended. Every GetMD5 overload stores
 * its result in one shared static field that LastHash returns, so LastHash reports the digest from
 * the most recent call, including the calls made inside VerifyMD5Hash.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Linq;

public static class MD5Hash
{
	/// <summary>
	/// Pairs are joined as key=value with no separator between pairs, then the secret is appended;
	/// e.g. {method:m, format:json} with secret s hashes "format=jsonmethod=ms". A sig entry added
	/// after this call stays out of the hashed text.
	/// </summary>
	public static string GetMD5FromParams (Dictionary <string, string> prms, string secretStr)
	{
		StringBuilder parametrs = new StringBuilder ();
		foreach (KeyValuePair<string, string> kv in prms.OrderBy(ob => ob.Key)) {
			parametrs.Append (kv.Key);
			parametrs.Append ("=");
			parametrs.Append (kv.Value);
		}
		parametrs.Append (secretStr);
		return GetMD5 (parametrs.ToString (), Encoding.UTF8);
	}
	
	public static string GetMD5 (string input, Encoding enc)
	{
		MD5 md5Hash = MD5.Create ();
		byte[] data = md5Hash.ComputeHash (enc.GetBytes (input));
		StringBuilder sBuilder = new StringBuilder ();
		// Each of the 16 digest bytes becomes two lowercase hex digits, giving 32 characters.
		for (int i = 0; i < data.Length; i++) {
			sBuilder.Append (data [i].ToString ("x2"));
		}
		md5 = sBuilder.ToString ();
		return md5;
	}
	
	public static string GetMD5 (char[] input, Encoding enc)
	{
		MD5 md5Hash = MD5.Create ();
		byte[] data = md5Hash.ComputeHash (enc.GetBytes (input));
		StringBuilder sBuilder = new StringBuilder ();
		
		for (int i = 0; i < data.Length; i++) {
			sBuilder.Append (data [i].ToString ("x2"));
		}
		
		md5 = sBuilder.ToString ();
		return md5;
	}
	
	public static string GetMD5 (byte[] input)
	{
		MD5 md5Hash = MD5.Create ();
		byte[] data = md5Hash.ComputeHash (input);
		StringBuilder sBuilder = new StringBuilder ();
		for (int i = 0; i < data.Length; i++) {
			sBuilder.Append (data [i].ToString ("x2"));
		}
		
		md5 = sBuilder.ToString ();
		return md5;
	}

	public static string LastHash {
		get{
			return md5;
		}
	}

	public static bool VerifyMD5Hash (string input, string hash, Encoding enc)
	{
		string hashOfInput = GetMD5 (input, enc);
		// Ignoring case lets an uppercase hex digest match the lowercase one built here.
		StringComparer comparer = StringComparer.OrdinalIgnoreCase;
		
		return 0 == comparer.Compare (hashOfInput, hash);
	}
	
	public static bool VerifyMD5Hash (byte[] input, string hash)
	{
		string hashOfInput = GetMD5 (input);
		StringComparer comparer = StringComparer.OrdinalIgnoreCase;
		
		return 0 == comparer.Compare (hashOfInput, hash);
	}
	
	private static string md5 = null;
}
