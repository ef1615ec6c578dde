/*
 * Declares the named application routes as an enum nested in a static class.
 */
namespace JalvoRio.SharedUtilities
{
    public static class UrlUtilities
    {
        /// <summary>
        /// Members take implicit values counting from 0 in declaration order, so WebPresenter is 0
        /// and ErrorHelp is 26. Inserting or reordering members shifts the number of every member
        /// after the change.
        /// </summary>
        public enum AppRoute
        {
            WebPresenter,
            BririRiaMain,
            Login,
            Logout,
            Surveys,
            Activities,
            EditActivity,
            SyncActivity,
            ClearCurrentActivityResponses,
            Screenshots,
            InsertJoinInstructions,
            JoinInstructions,
            Competitions,
            NewActivity,
            ContactSupport,
            Help,
            SyncAll,
            Modal,
            LearnMore,
            BackgroundWorker,
            UserProfile,
            UpdateBririRiaWin,
            ClearAllActivitiesResponses,
            Website,
            LoginInformation,
            PresentationRoot,
            ErrorHelp
        }
    }
}
