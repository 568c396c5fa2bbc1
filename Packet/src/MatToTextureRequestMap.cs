/// <summary>
/// Maps string keys to LiaComposeResult requests; the inherited isDone is true once every request
/// finishes.
/// </summary>
public class MatToTextureRequestMap : AsyncRequestMap<string, AsyncRequest<LiaComposeResult>, LiaComposeResult>
{

}
