/*
 * Holds the API's base address and the route of each call. Sender.getJsonRoutine posts to url
 * followed by one of these routes, so param_userAuth goes to the server's user/auth. The url ends
 * with a slash and no route starts with one, which keeps exactly one slash between them.
 */
namespace PelveTro.API
{
    public class Enviroment
    {
        // The event's API server; by default the server stand-in on this machine.
        public static string url = "http://localhost:8080/";

        /// <summary>
        /// These fields are public and not readonly, so code can change any route at run time.
        /// </summary>
        public static string param_getAppInfo = "app/info";
        public static string param_userGet = "user/get";
        public static string param_userAuth = "user/auth";
        public static string param_userChange = "user/change";
        public static string param_getMessages = "messages/get";
        public static string param_addMessages = "messages/add";
        public static string param_RankingAdd = "ranking/add";
        public static string param_photosGet = "photos/get";
        public static string param_photosGetPrevious = "photos/getPrevious";
        public static string param_photosAdd = "photos/add";
        public static string param_quiz = "quiz";
        public static string param_Schedules = "schedules";
        public static string param_messagesIsActive = "messages/isActive";
        public static string param_messagesAddPresentationMessage = "messages/addPresentationMessage";
        public static string param_getMenu = "menu";
    }
}
