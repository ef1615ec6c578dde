using System;

namespace JalvoRio.PowerPointAdaptee
{
    /// <summary>
    /// What the browser asks of PowerPoint through the pipe.
    /// </summary>
    public interface IRemoteBrowserManager
    {
        void NextSlide();
        void PrevSlide();
        void ExitPresentationFromBrowser();
        bool IsPresenting();
        int CurrentSlide();
        int TotalSlides();
        int MasterSlideWidth();
        int MasterSlideHeight();
        bool SlidesInsertable();
        void SetParent(SetParentMessage message);
        /// <summary>
        /// query defaults to the empty string, which Adaptee also uses when no activity is
        /// selected.
        /// </summary>
        void OpenExternalBrowser(SharedUtilities.UrlUtilities.AppRoute route, string query = "");
        string Title();
        string Notes();
        Uri PollUrl();
        string AllActivityUrlsJson();
        string FileName();
        void ConfigApp(string jsonResult);
    }
}
