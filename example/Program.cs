using System;
using MouseDiagEvents;

// dotnet run --project example -- DEVICE MASK
using (MouseDiagWrapper wrapper = new MouseDiagWrapper())
{
    Console.WriteLine(wrapper.RunTest(int.Parse(args[1]), args[0]));
    Console.WriteLine(wrapper.TestResults);
}
