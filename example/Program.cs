// The host's part: signs in the user of the first argument, makes PDP.db when missing, then answers
// each line of standard input, a JSON array ["ClassName", "Method", arg1, ...], on one line.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;

if (args.Length > 0) YshWebUI.User = new YshJWT.UserInfo() { UserNum = int.Parse(args[0]) };
if (!File.Exists("PDP.db"))
{
    foreach (string strFile in new string[] { "PDPControl.sql", "Stubs.sql", "Sample.sql" })
        YshGrid.GetCurrDBManager().GetDBAdapter(string.Empty).ExecuteCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, strFile)));
}
string strLine;
while ((strLine = Console.ReadLine()) != null)
{
    try
    {
        JArray arrRequest = JArray.Parse(strLine);
        Type type = typeof(PDPControl.CommonOpe).Assembly.GetType("PDPControl." + arrRequest[0], true);
        MethodInfo method = type.GetMethod(arrRequest[1].ToString());
        object[] arrArgs = method.GetParameters().Select((p, i) => arrRequest[i + 2].ToObject(p.ParameterType)).ToArray();
        object result = method.Invoke(method.IsStatic ? null : Activator.CreateInstance(type), arrArgs);
        Console.WriteLine(result as string ?? JsonConvert.SerializeObject(result));
    }
    catch (Exception ex)
    {
        Console.WriteLine("error: " + (ex.InnerException ?? ex).Message);
    }
}
