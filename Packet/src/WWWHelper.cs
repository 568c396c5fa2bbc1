// Runs the download coroutines of the definition tables and asset bundles (DefinitionBase, ABManager); lives across scenes.
public class WWWHelper : MonoSingleton<WWWHelper>
{
}
