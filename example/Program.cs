// The phone: launches the app on MainPage, then hands each line of standard input, a member name and its arguments,
// to the game's callback, the engine's game side or the phone's user side, and prints what it returns.
using System.Globalization;
using Microsoft.Phone;
using PhoneDirect3DXamlAppComponent;
using PhoneDirect3DXamlAppComponent.CppToCsHelper;
using PhoneDirect3DXamlAppInterop;

var app = new App();
app.RootFrame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
string line;
while (!Phone.Terminated && (line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', 2);
    var member = typeof(ICallback).GetMethod(words[0]) ?? typeof(Game).GetMethod(words[0]) ?? typeof(Phone).GetMethod(words[0]);
    if (member == null)
    {
        Console.WriteLine("no such member: " + words[0]);
        continue;
    }
    var parameters = member.GetParameters();
    string[] arguments = words.Length > 1 ? words[1].Split(' ', Math.Max(1, parameters.Length)) : [];
    object result = member.Invoke(member.IsStatic ? null : Game.Callback, parameters.Select((p, i) => p.ParameterType.IsEnum
        ? Enum.Parse(p.ParameterType, arguments[i]) : Convert.ChangeType(arguments[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray());
    if (member.ReturnType != typeof(void))
    {
        Console.WriteLine(result);
    }
}
