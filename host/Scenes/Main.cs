// Scene table: MainMobile, the main menu.
using UnityEngine;

namespace Host
{
    public static partial class Tables
    {
        [Scene("MainMobile")]
        private static void MainMobile()
        {
            GameObject controller = Obj("MainSceneController", null, typeof(MainSceneController));
            Obj("Camera", controller, typeof(Camera), typeof(UICamera)).GetComponent<UICamera>().enabled = false;
            Obj("Anchor", controller);
        }
    }
}
