using System;
using System.Collections;
using UnityEngine;

namespace PelveTro.API
{
    public class Sender
    {
        public static bool DebugMode;

        /// <summary>
        /// POSTs the form to Enviroment.url + param and calls back with the answer's text. A request
        /// that is not in the background shows Interaction_Manager.waitPanel until its answer is in.
        /// </summary>
        public static IEnumerator getJsonRoutine(Action<string> callback, string param, WWWForm form, bool background)
        {
            if (!background)
            {
                Interaction_Manager.waitPanel.SetActive(true);
            }

            WWW www = new WWW(Enviroment.url + param, form);
            yield return www;

            if (!background)
            {
                Interaction_Manager.waitPanel.SetActive(false);
            }

            string answer = www.error != null ? "error: " + www.error : www.text;

            if (DebugMode)
            {
                Debug.Log(param + ": " + answer);
            }

            callback(answer);
        }
    }
}
