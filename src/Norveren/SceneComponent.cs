namespace Norveren
{
    /// <summary>
    /// A part of a scene that the scene controller brings up in two phases, once the controller
    /// exists: first OnInit, then OnStart. A component that calls them itself is not called again.
    /// </summary>
    public class SceneComponent : NorverenMonoBehaviour
    {
        internal bool isInitialized;
        internal bool isStarted;

        public virtual void OnInit()
        {
            isInitialized = true;
        }

        public virtual void OnStart()
        {
            isStarted = true;
        }
    }
}
