/*
 * Reads the file named by the first command-line argument, passes its text to
 * WebSensorXmlConverter.Parse, then prints the reported SOAP method and every public property of
 * the result, recursing into collections. A ParseException or XmlException prints its message and
 * exits with code 1; success exits with 0.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using WebSensorParser.Verifiers;
using WebSensorParserNetStd.Converters;

// Parses the SOAP message in the file named on the command line and prints what the library verified.
try
{
    var result = WebSensorXmlConverter.Parse(File.ReadAllText(args[0]), out SoapMethodEnum method);
    Console.WriteLine("SOAP method: " + method);
    Print(result, "");
    return 0;
}
catch (Exception e) when (e is ParseException || e is XmlException)
{
    Console.WriteLine(e.Message);
    return 1;
}

static void Print(object obj, string indent)
{
    foreach (var property in obj.GetType().GetProperties())
    {
        var value = property.GetValue(obj);
        // Dictionaries are listed by their values only, so keys are never printed; other
        // ICollections are listed element by element, and anything else, strings included, prints
        // as one line.
        var channels = value is IDictionary dictionary ? dictionary.Values : value as ICollection;
        if (channels == null)
        {
            Console.WriteLine($"{indent}{property.Name} = {value}");
            continue;
        }

        Console.WriteLine($"{indent}{property.Name}:");
        foreach (var channel in channels)
        {
            Console.WriteLine($"{indent}  -");
            Print(channel, indent + "    ");
        }
    }
}
