using CalbeTra.BusinessLogic;
using Prism.Mvvm;

namespace CalbeTra.ViewModels
{
    public class BaseViewModel : BindableBase
    {
        /// <summary>
        /// The program's one DataManager, and through it its one engine, shared by every view model.
        /// </summary>
        public static DataManager DataManager { get; set; } = new DataManager();
    }
}
