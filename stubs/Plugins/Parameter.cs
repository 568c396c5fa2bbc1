// Stand-in for the Firebase Unity SDK (Firebase.Analytics.Parameter): an event parameter, name and value.
namespace Firebase.Analytics
{
	public class Parameter
	{
		public Parameter(string parameterName, string parameterValue)
		{
		}

		public Parameter(string parameterName, long parameterValue)
		{
		}

		public Parameter(string parameterName, double parameterValue)
		{
		}
	}
}
