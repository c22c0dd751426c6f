/*
 * Writes nested Dictionary<string, object> and List<object> values to the Unity log as indented
 * text. printList and printDictionary build one string each and log it once; addListToString and
 * addDictionaryToString recurse into each other. Each test checks IDictionary before IList and
 * then casts to the concrete generic type, so nested values must be exactly those types.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;


public class PrettyPrint : Object
{
    public static void printList(List<object> list)
    {
        StringBuilder builder = new StringBuilder();
        builder.Append("[\n");

		// The typed foreach variable casts every element, so each list item must be a
		// Dictionary<string, object>.
		foreach(Dictionary<string, object> d in list)
		{
            builder.Append("   {\n");
            addDictionaryToString(builder, d);
            builder.Append("   },\n ");            
        }
        builder.Append("]\n");
        Debug.Log(builder.ToString());
    }


    public static void printDictionary(Dictionary<string, object> dict)
    {
        StringBuilder builder = new StringBuilder();
		List<string> keys = new List<string> (dict.Keys);

        builder.Append("{\n");

        foreach (string key in keys)
        {
            if(dict[key] is System.Collections.IDictionary)
            {
                // "{{" is an escaped brace in the format string and writes a single "{".
                builder.AppendFormat("    {0}: {{\n ",key);
                addDictionaryToString(builder, (Dictionary<string, object>)dict[key]);
                builder.Append("     },\n");
            }
            else if (dict[key] is System.Collections.IList)
            {
                builder.AppendFormat("    {0}: [ ", key);
				addListToString(builder, (List<object>)dict[key]);
				builder.Append("     ],\n");
            }
            else
            {
                // Scalars go through String.Format, so a null value prints as empty.
                builder.AppendFormat("    {0}: {1},\n", key, dict[key]);
            }

        }

        builder.Append("\n}\n");

        Debug.Log(builder.ToString());
    }

    /// <summary>
    /// Nested dictionaries and lists are written as blocks, scalars one a line.
    /// </summary>
    public static void addListToString(StringBuilder builder, List<object>  list)
    {
        foreach(object o in list)
        {
            if (o is System.Collections.IDictionary)
            {
                builder.Append("    {  ");
                addDictionaryToString(builder, (Dictionary<string, object>)o);
                builder.Append("     },\n");
            }
            else if (o is System.Collections.IList)
            {
                builder.Append("   [ ");
                addListToString(builder, (List<object>)o);
                builder.Append("     ],\n");
            }
            else
            {
                builder.AppendFormat("    {0},\n", o);
            }
        }
    }

    public static void addDictionaryToString(StringBuilder builder, Dictionary<string, object> dict)
    {
		List<string> keys = new List<string> (dict.Keys);

        foreach (string key in keys)
        {
            if (dict[key] is System.Collections.IDictionary)
            {
                builder.AppendFormat("    {0}: {{ ", key);
                addDictionaryToString(builder, (Dictionary<string, object>)dict[key]);
                builder.Append("     },\n");
            }
            else if (dict[key] is System.Collections.IList)
            {
                builder.AppendFormat("    [ {0}: ", key);
                addListToString(builder, (List<object>)dict[key]);
                builder.Append("     ],\n");
            }
            else
            {
                // Unlike printDictionary, scalar lines here end without a comma.
                builder.AppendFormat("    {0}: {1}\n", key, dict[key]);
            }
        }
    }
}
