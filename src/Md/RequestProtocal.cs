namespace ZalriLor.Interface
{
	/// <summary>
	/// An unset RequestProtocal value defaults to TCP, because TCP is 0.
	/// </summary>
	public enum RequestProtocal
	{
		/// <summary>
		///Tcp协议
		/// </summary>
		TCP=0,

		/// <summary>
		///Http协议
		/// </summary>
		HTTP=1,
	}
}
