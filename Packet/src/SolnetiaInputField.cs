using UnityEngine.UI;

// The game's text input (chat, status message).
public class SolnetiaInputField : InputField
{
}
