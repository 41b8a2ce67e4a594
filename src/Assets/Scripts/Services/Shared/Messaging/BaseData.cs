namespace DraroZo.Avatar
{
	public abstract class BaseData 
	{
		public virtual string InternalName					{ get { return string.Empty; } }	// Won't be referenced by anything
	}
}
