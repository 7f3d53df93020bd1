/*
 * Brings up a scene's components in two phases from the controller's Start: the controller's init,
 * every other active component's OnInit, the controller's start, then each component's OnStart.
 * The isInitialized and isStarted flags it shares with SceneComponent keep a phase from running
 * twice.
 */
using System.Collections.Generic;

namespace Norveren
{
    /// <summary>
    /// The controller of a scene and its event bus. Start runs its own OnInit, the scene
    /// components' OnInit, its own OnStart, then the scene components' OnStart.
    /// </summary>
    public class SceneController : SceneComponent
    {
        private static SceneController _instance;

        public static SceneController GetInstance()
        {
            // The first controller found is cached. Unity's == treats a destroyed controller as
            // null, so a new search runs then.
            if (_instance == null)
            {
                _instance = FindObjectOfType<SceneController>();
            }
            return _instance;
        }

        public virtual void Start()
        {
            // The list is gathered before any OnInit runs, so a component created during the init
            // phase is not brought up here.
            List<SceneComponent> components = _GetSceneComponents();
            OnInit();
            foreach (SceneComponent component in components)
            {
                // A component destroyed by an earlier component's OnInit compares equal to null
                // and is skipped.
                if (component != null && !component.isInitialized)
                {
                    component.OnInit();
                    component.isInitialized = true;
                }
            }
            OnStart();
            foreach (SceneComponent component in components)
            {
                if (component != null && !component.isStarted)
                {
                    component.OnStart();
                    component.isStarted = true;
                }
            }
        }

        /// <summary>
        /// These hide SceneComponent's versions, so Start calls them and the controller's own
        /// isInitialized and isStarted flags stay unset.
        /// </summary>
        protected new virtual void OnInit()
        {
        }

        protected new virtual void OnStart()
        {
        }

        public SceneComponent GetSceneComponent(string typeName)
        {
            foreach (SceneComponent component in FindObjectsOfType<SceneComponent>())
            {
                if (component.GetType().Name == typeName)
                {
                    return component;
                }
            }
            return null;
        }

        private List<SceneComponent> _GetSceneComponents()
        {
            List<SceneComponent> components = new List<SceneComponent>();
            foreach (SceneComponent component in FindObjectsOfType<SceneComponent>())
            {
                if (!(component is SceneController))
                {
                    components.Add(component);
                }
            }
            return components;
        }
    }
}
