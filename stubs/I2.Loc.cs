/*
 * Stand-in for the I2 localization library (I2.Loc): the current language, and the event raised
 * when it changes. No translations are held.
 */
namespace I2.Loc
{
    public delegate void OnLocalizeCallback();

    public static class LocalizationManager
    {
        private static string currentLanguage = "English";

        public static event OnLocalizeCallback OnLocalizeEvent;

        /// <summary>Setting a new language raises OnLocalizeEvent.</summary>
        public static string CurrentLanguage
        {
            get => currentLanguage;
            set
            {
                if (value == currentLanguage) return;
                currentLanguage = value;
                OnLocalizeEvent?.Invoke();
            }
        }
    }
}
