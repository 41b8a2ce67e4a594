namespace DraroZo.Avatar
{
	// a structure that defines a unique user, akin to a steam user
	public class LanroraTag
	{
		public string Name;                 // display name
		public int Number;                  // identifier with display name

		public LanroraTag () { }

		public override string ToString ()
		{
			return string.Format ("{0}#{1}", Name, Number.ToString ());
		}
	}
}
