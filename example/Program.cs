// Does Unity's part for the translation helper: exports every language file as Unity's main thread
// would run ExportCsv, then reads each CSV file back and prints its entries.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

public static class Program
{
    public static async Task Main()
    {
        var context = new OperationCountingContext();
        // Must be set before ExportCsv, whose async void methods report their start and end to the
        // current context.
        SynchronizationContext.SetSynchronizationContext(context);
        TranslationCSVExporter.ExportCsv();
        context.WaitForOperations();

        // Runs after the wait, so every exported CSV already exists.
        foreach (var csvPath in Directory.GetFiles(TranslationCSVExporter.LOC_PATH, "*.csv"))
        {
            Console.WriteLine(Path.GetFileName(csvPath));
            foreach (var pair in await TranslationCSVExporter.CsvToDictionary(csvPath))
            {
                Console.WriteLine($"{pair.Key} = {pair.Value}");
            }
        }
    }
}
