using CalbeTra.BusinessLogic;
using CalbeTra.ViewModels;
using NorneFen.BusinessObjects;
using Stubs;

/// <summary>Each test: a new home folder and a new DataManager, as the program starts; the engine stops after it.</summary>
public abstract class ProgramTest : IDisposable
{
    protected readonly string Home;
    protected readonly DataManager Data;

    protected ProgramTest()
    {
        _ = StandInServer.Url;
        Home = TestData.NewHome();
        Data = BaseViewModel.DataManager = new DataManager();
    }

    /// <summary>The first login of a company's user; answers the saved settings.</summary>
    protected DpSettings LogIn(Company company, bool rememberMe = true)
    {
        Xunit.Assert.Equal(string.Empty, Data.Login(company.User, company.Password, rememberMe, null));
        return Data.GetSettings();
    }

    public void Dispose() => Data.StopEngine();
}
