/*
 * Gives the compiled loader its game object by finding or adding a CanvasFacebookGameObject
 * component and attaching a CanvasFacebook to it.
 */
namespace Facebook.Unity.Canvas
{
    /// <summary>
    /// This class is used to load the Facebook SDK.
    /// </summary>
    internal class CanvasFacebookLoader : FB.CompiledFacebookLoader
    {
        protected override FacebookGameObject FBGameObject
        {
            get
            {
                CanvasFacebookGameObject fb =
                    ComponentFactory.GetComponent<CanvasFacebookGameObject>(
                        ComponentFactory.IfNotExist.AddNew);
                // An existing Facebook instance is kept, so reading this property again does not
                // replace it.
                if (fb.Facebook == null)
                {
                    fb.Facebook = new CanvasFacebook();
                }

                return fb;
            }
        }
    }
}
