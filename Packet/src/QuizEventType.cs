/// <summary>
/// The kinds of event quiz, one per name below.
/// </summary>
public enum QuizEventType
{
	login,
	attend,
	quiz,
	research,
	couple,
	drop,
	hotdeal,
	openWeb,
	gemFevertime,
}
