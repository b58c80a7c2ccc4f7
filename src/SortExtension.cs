using System.Collections.Generic;
using System.Linq;

public static class SortExtensions {

	// Best score first. Stable: equal scores keep their order, so an entry added last stays behind
	// an equal one (Player.NewGlobalRecord relies on it).
	public static void SortExtension (this List<Player.TopPl> list) {
		List<Player.TopPl> sorted = list.OrderByDescending (tp => tp.Score).ToList ();
		list.Clear ();
		list.AddRange (sorted);
	}
}
