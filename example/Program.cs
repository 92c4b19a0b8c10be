// Does the COM host's part: creates KPeConfi as a client would through its ProgId, logs in and
// reads the server date and a provider's rows.
// Usage: dotnet run --project example -- <host:port> <service> <user> <password> <provider>
using System;
using KPeConfiBD;

using (KPeConfi kpe = new KPeConfi())
{
    kpe.Set_Appserver(args[0], args[1]);
    int result = kpe.ProgramLogin(new object[] { args[2], args[3] }, out object output, out string error);
    Console.WriteLine("ProgramLogin: " + result + " " + (result == 0 ? Show(output) : error));
    if (result == 0)
    {
        Console.WriteLine("BuscarFechaServidor: " + kpe.BuscarFechaServidor());
        object parameters = DBNull.Value;
        object ownerData = null;
        object[] rows = (object[])kpe.AS_GetRecords(args[4], -1, out int count, 0, null, ref parameters, ref ownerData);
        Console.WriteLine(args[4] + ": " + count + " rows");
        foreach (object row in rows)
        {
            Console.WriteLine(Show(row));
        }
    }
}

static string Show(object value)
{
    return value is object[] items ? string.Join(" | ", Array.ConvertAll(items, Show)) : Convert.ToString(value);
}
