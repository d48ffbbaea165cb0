namespace Caltavex.Common {
	/// <summary>
	/// A container for common constants, mostly UIs in Caltavex Share
	/// </summary>
	public static class CommonConstants {
		/// <summary>
		/// the uri of WebService web service
		/// </summary>
		public static readonly string EventSinkWebServiceUri = "EventSinkWebService.cs.asmx";

		/// <summary>
		/// the uri of InitOTP web service
		/// </summary>
		public static readonly string InitOTPWebServiceUri = "OTPWebService.cs.asmx";

		/// <summary>
		/// The uri of PolicyWebService web service
		/// </summary>
		public static readonly string PolicyWebServiceUri = "PolicyWebService.cs.asmx";

		/// <summary>
		/// The uri of AuthenticationWebService web service
		/// </summary>
		public static readonly string AuthenticationWebServiceUri = "AuthenticationWebService.cs.asmx";

		/// <summary>
		/// The uri of the SecretWebService web service
		/// </summary>
		public static readonly string SecretWebServiceUri = "SecretWebService.cs.asmx";
		
		/// <summary>
		/// the uri of the DefinitionsDispatcher web service
		/// </summary>
		public static readonly string DefinitionsDispatcherWebServiceUri = "DefinitionsDispatcher.aspx";
		
		/// <summary>
		/// the uri of the EventSinkDataTunnel web service
		/// </summary>
		public static readonly string EventSinkDataTunnelWebServiceUri = "EventSinkDataTunnel.aspx";
	}
}
