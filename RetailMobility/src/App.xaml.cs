using FreshMvvm;
using RetailMobility.Databases.SQLite;
using RetailMobility.Helpers;
using RetailMobility.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RetailMobility
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        /// <summary>
        /// The app's database
        /// </summary>
        public static RMDatabase Database { get; private set; }

        /// <summary>
        /// Opens the database, starts the sync and discovery servers and shows the main page.
        /// </summary>
        public App()
        {
            InitializeComponent();

            Database = new RMDatabase();

            Globals.Initialize();
            Globals.SyncServer.Enabled = true;

            MainPage = new NavigationPage(FreshPageModelResolver.ResolvePageModel<MainPageModel>())
            {
                BarBackgroundColor = (Color)Resources["NavigationBarBackgroundColor"],
                BarTextColor = (Color)Resources["NavigationBarTextColor"]
            };
        }
    }
}
