/*
 * Starts OneSignal push notifications when this object starts, and registers a handler for opened
 * notifications whose body is empty.
 */
using UnityEngine;
public class OneSignalManagers : MonoBehaviour 
{
    private void Start()
    {
       
        OneSignal.StartInit("YOUR_ONESIGNAL_APP_ID", null)
        .HandleNotificationOpened(HandleNotificationOpened)
         .EndInit();
    }
   
	private static void HandleNotificationOpened(OSNotificationOpenedResult result)
    { 

    }
    
}
