// A MonoBehaviour that lives across panels, to run coroutines that must outlive the panel that starts them.
public class UICoroutineExecutor : MonoSingleton<UICoroutineExecutor>
{
}
