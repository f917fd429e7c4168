using Xamarin.Forms;

using NorsaVo.Views;

namespace NorsaVo
{
    /// <summary>
    /// The shared Forms application. Its own screens are not part of this head, so the main page
    /// is a plain PhysKeyContentPage that receives the remote-control keys.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            MainPage = new PhysKeyContentPage();
        }
    }
}
