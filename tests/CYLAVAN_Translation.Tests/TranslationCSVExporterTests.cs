/*
 * Tests the translation exporter: that ExportCsv writes a CSV beside each language JSON file, that
 * a dictionary written by SerializeDictionaryToCsv reads back unchanged through CsvToDictionary,
 * and that reading skips blank lines and keeps a repeated key's first value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

public class TranslationCSVExporterTests
{
    [Fact]
    public void ExportCsvWritesACsvBesideEachLanguageFileAndSkipsOneWithoutADictionary()
    {
        var languages = TranslationCSVExporter.LOC_PATH;
        if (Directory.Exists(languages))
        {
            // Deleting the folder first stops files from earlier runs, such as a stale Broken.csv,
            // from deciding the assertions.
            Directory.Delete(languages, true);
        }
        Directory.CreateDirectory(languages);
        File.WriteAllText(Path.Combine(languages, "English.json"), "{\"hello\":\"Hello, traveller\",\"quote\":\"Say \\\"yes\\\" now\",\"two\":\"Say \\\"a\\\" and \\\"b\\\" now\",\"lines\":\"One\\nTwo\"}");
        File.WriteAllText(Path.Combine(languages, "German.json"), "{\"hello\":\"Hallo\",\"bye\":\"Tschüss\"}");
        // The JSON literal null holds no dictionary, so this file gives the skipped case.
        File.WriteAllText(Path.Combine(languages, "Broken.json"), "null");

        // The previous context is saved and restored after the wait, so the counting context does
        // not stay installed for later code on this thread.
        var previous = SynchronizationContext.Current;
        var context = new OperationCountingContext();
        SynchronizationContext.SetSynchronizationContext(context);
        TranslationCSVExporter.ExportCsv();
        // Waiting here lets the CSV files be read only after every operation the context counted
        // has completed.
        context.WaitForOperations();
        SynchronizationContext.SetSynchronizationContext(previous);

        // The expected lines show a comma-bearing value wrapped in quotes, inner quotes doubled,
        // and a newline written as backslash followed by n.
        Assert.Equal(new[] { "hello,\"Hello, traveller\"", "quote,Say \"\"yes\"\" now", "two,Say \"\"a\"\" and \"\"b\"\" now", "lines,One\\nTwo" }, File.ReadAllLines(Path.Combine(languages, "English.csv")));
        Assert.Equal(new[] { "hello,Hallo", "bye,Tschüss" }, File.ReadAllLines(Path.Combine(languages, "German.csv")));
        Assert.False(File.Exists(Path.Combine(languages, "Broken.csv")));
    }

    [Fact]
    public async Task SerializeDictionaryToCsvIsReadBackByCsvToDictionary()
    {
        var path = Path.Combine(AppContext.BaseDirectory, "roundtrip.csv");
        // These entries cover commas, quotes, an empty value, and both LF and CRLF line breaks.
        var dictionary = new Dictionary<string, string>
        {
            { "plain", "Hello world" },
            { "comma,key", "one, two" },
            { "quotes", "Say \"hi\" now" },
            { "quoted", "\"Quoted\"" },
            { "quoted words", "\"a\" and \"b\"" },
            { "inch", "Size 5\" screen" },
            { "comma then quote", "Hello, \"friend\" here" },
            { "quote then comma", "\"Hi\", she said" },
            { "comma,quote and newline", "x \"y\", z\r\nend" },
            { "comma,empty", "" },
            { "newline", "One\nTwo" },
            { "windows", "One\r\nTwo" },
        };

        await TranslationCSVExporter.SerializeDictionaryToCsv(dictionary, path);

        Assert.Equal(dictionary, await TranslationCSVExporter.CsvToDictionary(path));
    }

    [Fact]
    public async Task CsvToDictionarySkipsBlankLinesAndKeepsTheFirstValueOfARepeatedKey()
    {
        var path = Path.Combine(AppContext.BaseDirectory, "handwritten.csv");
        // The blank line and the second hello line test skipping and first-value-wins.
        File.WriteAllText(path, "hello,Hello\r\n\r\nbye,Bye\r\nhello,Again\r\n");

        var dictionary = await TranslationCSVExporter.CsvToDictionary(path);

        Assert.Equal(new Dictionary<string, string> { { "hello", "Hello" }, { "bye", "Bye" } }, dictionary);
    }
}
