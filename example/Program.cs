// A station program's part: it logs its user in at its station and walks each serial through the station's step.
// Example.exe <user> <password> <source> <make code> <serial>...
using System;
using MES接口;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            string user = args[0], password = args[1], source = args[2], makeCode = args[3];
            new LogicHandler();
            for (int i = 4; i < args.Length; i++)
            {
                string sn = args[i], error, madeBy;
                Console.WriteLine("== " + sn);
                Console.WriteLine("CheckUserLoginAndSource: " + LogicHandler.CheckUserLoginAndSource(user, password, source, out error) + " " + error);
                Console.WriteLine("CheckIfFirstMakeSerial: " + LogicHandler.CheckIfFirstMakeSerial(sn, makeCode, source));
                Console.WriteLine("CheckCurrentStep: " + LogicHandler.CheckCurrentStep(sn, makeCode, source, "Make!PackageCollection", out error) + " " + error);
                Console.WriteLine("UpdateMakeMessage: " + LogicHandler.UpdateMakeMessage(sn, makeCode, source, user, "", out error) + " " + error);
                Console.WriteLine("GetMakeInfo: " + LogicHandler.GetMakeInfo(sn, out madeBy, out error) + " " + madeBy + " " + error);
            }
        }
    }
}
