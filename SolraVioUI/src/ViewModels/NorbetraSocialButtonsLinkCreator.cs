/*
 * Supplies the social link addresses for Common.ISocialButtonsLinkCreator; each method returns a
 * constant string and the class holds no state.
 */
using SolraVio.Models.MusicInfo;
using Common.ViewModels;
using Common.Commands;
using System.Windows;
using SolraVio.UI.Properties;

namespace SolraVio.UI.ViewModels
{
    public class NorbetraSocialButtonsLinkCreator : Common.ISocialButtonsLinkCreator
    {
        public string GetFacebookLink()
        {
            return "http://links.example/facebook";
        }

        public string GetYoutubeLink()
        {
            return "https://links.example/youtube";
        }
    }
}
