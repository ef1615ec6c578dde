using System.Linq;
using System.ComponentModel;

namespace JalvoRio.Shared
{
    public class UrlUtilities
    {
        /// <summary>
        /// The nested enum is reached as UrlUtilities.AppRoute through the type name, so no
        /// instance is needed to use it.
        /// </summary>
        public UrlUtilities()
        {
        }

        /// <summary>
        /// Each member has an explicit number, so reordering or inserting members keeps every
        /// existing value. Casting an int outside 0 to 22 gives an unnamed value that
        /// Enum.IsDefined reports as false.
        /// </summary>
        public enum AppRoute
        {
            /// <summary>
            /// Zero is the default for any enum, so an AppRoute field or array element left unset
            /// reads as WebPresenter.
            /// </summary>
            WebPresenter = 0,
            /// <summary>
            /// The result of clicking on "Start/Join" from a web page; provides functionality to join and start events.
            /// </summary>
            BririRiaMain = 1,
            /// <summary>
            /// The login.aspx page.
            /// </summary>
            Login = 2,
            /// <summary>
            /// The logout.aspx page.
            /// </summary>
            Logout = 3,
            /// <summary>
            /// The surveys.aspx page.
            /// </summary>
            Surveys = 4,
            /// <summary>
            /// The activities.aspx page.
            /// </summary>
            Activities = 5,
            /// <summary>
            /// Edit an activity.
            /// </summary>
            EditActivity = 6,
            /// <summary>
            /// Sync an activity to a mobile presenter.
            /// </summary>
            SyncActivity = 7,
            /// <summary>
            /// The screenshots.aspx page.
            /// </summary>
            Screenshots = 8,
            /// <summary>
            /// The join instructions page.
            /// </summary>
            InsertJoinInstructions = 9,
            JoinInstructions = 10,
            Competitions = 11,
            NewVideo = 12,
            NewWebpage = 13,
            /// <summary>
            /// Add a new activity
            /// </summary>
            NewActivity = 14,
            /// <summary>
            /// Contact support form.
            /// </summary>
            ContactSupport = 15,
            /// <summary>
            /// Help page.
            /// </summary>
            Help = 16,
            /// <summary>
            /// Sync all modified activities
            /// </summary>
            SyncAll = 17,
            /// <summary>
            /// Dispaly a modal popup dialog for the user.
            /// </summary>
            Modal = 18,
            /// <summary>
            /// Display details for learning more about this site.
            /// </summary>
            LearnMore = 19,
            /// <summary>
            /// The page to remote control a presentation.
            /// </summary>
            RemoteControl = 20,
            /// <summary>
            /// The BackgroundWorker.asmx web service.
            /// </summary>
            BackgroundWorker = 21,
            /// <summary>
            /// The profile for a user.
            /// </summary>
            UserProfile = 22,
        }
    }
}
