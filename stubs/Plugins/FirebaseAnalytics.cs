// Stand-in for the Firebase Unity SDK (Firebase.Analytics): the calls the game makes, recording nothing.
namespace Firebase.Analytics
{
	/// <summary>
	/// Every logging and user call has an empty body here, so nothing is recorded or sent, unlike
	/// the Firebase SDK, which passes events to Analytics.
	/// </summary>
	public static class FirebaseAnalytics
	{
		public const string EventAppOpen = "app_open";
		public const string EventEcommercePurchase = "ecommerce_purchase";
		public const string EventLogin = "login";
		public const string EventSignUp = "sign_up";
		public const string ParameterCurrency = "currency";
		public const string ParameterSignUpMethod = "sign_up_method";
		public const string ParameterTransactionId = "transaction_id";
		public const string ParameterValue = "value";

		public static void LogEvent(string name)
		{
		}

		public static void LogEvent(string name, string parameterName, string parameterValue)
		{
		}

		public static void LogEvent(string name, string parameterName, double parameterValue)
		{
		}

		public static void LogEvent(string name, string parameterName, long parameterValue)
		{
		}

		public static void LogEvent(string name, string parameterName, int parameterValue)
		{
		}

		public static void LogEvent(string name, params Parameter[] parameters)
		{
		}

		public static void SetUserId(string userId)
		{
		}

		public static void SetUserProperty(string name, string property)
		{
		}
	}
}
