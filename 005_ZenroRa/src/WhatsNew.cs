using NorvoNor;
using ZenroRa.Properties;

namespace ZenroRa
{
    /// <summary>
    /// Tells the user which version is installed the first time they log on. How often it was
    /// shown is kept in the WhatsNewShowCount option, so later logons show nothing.
    /// </summary>
    public static class WhatsNew
    {
        public static void Display()
        {
            int.TryParse(OptionsPersistence.ReadOption(OptionsPersistence.OptionKeys.WhatsNewShowCount), out int iShowCount);
            if (iShowCount > 0)
            {
                return;
            }
            OptionsPersistence.WriteOption(OptionsPersistence.OptionKeys.WhatsNewShowCount, (iShowCount + 1).ToString());
            UserNotification.ShowMessage(string.Format(Resources.WhatsNew_Message, Resources.Product_Name, typeof(WhatsNew).Assembly.GetName().Version));
        }
    }
}
