using ElvoZo;

// Prints the file named on the command line tidied, or the reader's error on standard error.
if (args.Length != 1)
{
    Console.Error.WriteLine("usage: Example FILE");
    return 2;
}
try
{
    byte[] tidied = ZALSATRAJsonTidier.Format(File.ReadAllBytes(args[0]), args[0]);
    using var stdout = Console.OpenStandardOutput();
    stdout.Write(tidied);
    return 0;
}
catch (ZALSATRAJsonReaderException e)
{
    Console.Error.WriteLine(e.Message);
    return 1;
}
