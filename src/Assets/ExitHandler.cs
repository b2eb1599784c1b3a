/*
 * Quits the running application when its Exit method is called.
 */
using UnityEngine;

public class ExitHandler : MonoBehaviour
{
    /*退出程序*/
    public void Exit()
    {
        Application.Quit();
    }
}
