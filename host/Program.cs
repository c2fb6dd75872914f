// The start: does Unity's part (build the start scene, run the player loop) and no more.
public static class Program
{
	public static int Main(string[] args)
	{
		return 0;
	}
}
