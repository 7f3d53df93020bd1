/*
 * SystemButtonBack.cs
 * created 01.09.2015 21:40:56
 */

using System;

using Norveren.Event;


using UnityEngine;
using Game.UI;


/// <summary>
/// Back button controller class implementation.
/// </summary>
public class SystemButtonBack : Norveren.SceneComponent
{
    /// <summary>
    /// Latest dialog reported through Dialog.OnCreate; it is cleared only when Escape closes it
    /// here.
    /// </summary>
    private Dialog _context;

    private string _firstSceneName;
    /// <summary>
    /// One-shot callback for the window that is currently open; Escape invokes it with false and
    /// then drops it, so a second press falls through to the next branch.
    /// </summary>
    private Action<bool> _closeHandlerActiveWindow;
    

    /// <summary>
    /// Initializes a new instance module.
	/// </summary>
    public SystemButtonBack() 
    { }

    void Start() 
    {
        // Subscribing to a static event ties this instance to every Dialog creation; OnDestroy
        // removes the handler so a destroyed component is not called.
        Dialog.OnCreate += _HandlerOnCreate;
        _firstSceneName = "MainMobile";
    }

    private void _SetContext(Dialog dialog)
    {
        _context = dialog; 
    }

    public void SetCloseHandlerActiveWindow(Action<bool> closeHandlerActiveWindow)
    {
        _closeHandlerActiveWindow = closeHandlerActiveWindow;
    }
    void OnDestroy()
    {
        Dialog.OnCreate -= _HandlerOnCreate;
    }

    void _HandlerOnCreate(Dialog dialog)
    {
        _SetContext(dialog);
    }

    public void Update()
    {  
        // Escape is handled in priority order: a registered close handler first, then the exit
        // prompt on the first scene when no dialog is tracked, then closing the tracked dialog,
        // then toggling a pause panel, and finally loading the Main scene.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            var dialogResultMatch = FindObjectOfType<DialogResultMatch>();
            if (dialogResultMatch != null)
            {
                ((Game.SceneController)Norveren.SceneController.GetInstance()).LoadScene("Main");
            }

            if(_closeHandlerActiveWindow != null)
            {
                _closeHandlerActiveWindow.Invoke(false);
                _closeHandlerActiveWindow = null;
            }
            else if (Application.loadedLevelName == _firstSceneName && _context == null)
            {
                var dialog = Dialog.CreateInstance("Exit");
                dialog.SetText(Game.World.GetLang("Exit game?"));
                dialog.AddListener("on_click_yes", this._OnClickExitGame);
                dialog.ShowDialogWithScaling();
            }
            else if (_context != null)
            {
                _context.HideDialogWindow();
                Destroy(_context.gameObject);
                _context = null;
            }
            else
            {
                var draggeblePause = FindObjectOfType<DraggeblePauseController>();

                if (draggeblePause != null)
                {
                    draggeblePause.Toggle();
                    return;
                }

                ((Game.SceneController)Norveren.SceneController.GetInstance()).LoadScene("Main");
            }
            
        }
    }

    private void _OnClickExitGame(GameEvent evt)
    {
        // Quitting waits one second through Invoke, which finds QuitProgramm by its name, so
        // renaming that method stops the exit without a compile error.
        Invoke("QuitProgramm", 1f);
    }


    public void QuitProgramm()
    {
        Application.runInBackground = false;
        Application.Quit();
    }

}
