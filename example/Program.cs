using System;
using System.Data;
using countdown;

// Runs its arguments as one batch, as the client does, then the last one as a query twice more.
class Program
{
    static void Main(string[] args)
    {
        DataTable table = DBHelper.WUpdate(args);
        Console.WriteLine(table.TableName);
        foreach (DataRow row in table.Rows)
        {
            Console.WriteLine(string.Join("\t", row.ItemArray));
        }
        string last = args[args.Length - 1];
        Console.WriteLine(DBHelper.execOriQuery(last, ""));
        Console.WriteLine(DBHelper.DTWData(new MYdes().Encrypt(last)));
    }
}
