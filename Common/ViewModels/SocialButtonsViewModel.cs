using Common.Interfaces;
using Common.Models;

namespace Common.ViewModels
{
    /// <summary>
    /// The social-site buttons of a program. This program's window has buttons of its own with
    /// their own click handlers (MainView), so nothing binds to this one and it keeps nothing.
    /// </summary>
    public class SocialButtonsViewModel : ViewModelBase
    {
        public SocialButtonsViewModel(string applicationName, ISocialButtonsLinkCreator linkCreator,
                                      IEnvironmentProvider environmentProvider, bool isVisible,
                                      ApplicationSettings settings)
        {
        }
    }
}
