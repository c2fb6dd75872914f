// Stand-in for the Facebook Unity SDK: the result interfaces handed to callbacks.
namespace Facebook.Unity
{
	/// <summary>
	/// Declares the SDK's callback delegates and result interfaces, with FBResult as one class
	/// whose settable properties implement every result interface. Here the results carry only
	/// Error, RawResult, Cancelled and Url.
	/// </summary>
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);

	public interface IResult
	{
		string Error { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}

	public interface IGraphResult : IResult
	{
	}

	public interface ILoginResult : IResult
	{
	}

	public interface IAppRequestResult : IResult
	{
	}

	public interface IShareResult : IResult
	{
	}

	public interface IAppInviteResult : IResult
	{
	}

	public interface IAppLinkResult : IResult
	{
		string Url { get; }
	}

	internal class FBResult : IGraphResult, ILoginResult, IAppRequestResult, IShareResult, IAppInviteResult, IAppLinkResult
	{
		public string Error { get; set; }
		public string RawResult { get; set; }
		public bool Cancelled { get; set; }
		public string Url { get; set; }
	}

	/// <summary>
	/// This HttpMethod has only GET and DELETE, while the SDK's also has POST.
	/// </summary>
	public enum HttpMethod
	{
		GET,
		DELETE
	}
}
