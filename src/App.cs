/*
 * Opens one window whose navigation stack starts at the login page.
 */
using ComercialAPP.Views;

namespace ComercialAPP;

public class App : Application
{
    protected override Window CreateWindow(IActivationState? activationState)
    {
        return new Window(new NavigationPage(new LoginPage()));
    }
}
