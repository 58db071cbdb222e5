/// <summary>
/// Holds one unmanaged pointer, null until Attach sets it and Detach clears it.
/// </summary>
internal class NativeObjectHolder : ay
{
	private unsafe b8o* target;

	public unsafe NativeObjectHolder()
	{
		target = null;
	}

	public unsafe void Attach(b8o* value)
	{
		target = value;
	}

	public unsafe void Detach()
	{
		target = null;
	}
}
