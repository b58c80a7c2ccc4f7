/// <summary>
/// Dialog text with its quest, a shown flag and a default height of 190.
/// </summary>
public class Dialog{
	public string Content;
	public bool IsShow;
	public Quest Quest;
	public float ContentHeight = 190;
}
