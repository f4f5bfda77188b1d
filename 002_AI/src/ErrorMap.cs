/*
 * Validation error map from field name to error keys to message lists, which Merge flattens into
 * one string per field.
 */
using System.Collections.Generic;
using System.Text;

public class ErrorMap : Dictionary<string, Dictionary<string, string[]>>
{
    public override string ToString()
    {
        return UGen.ToString(this);
    }

    /// <summary>
    /// Overwrites output[field] with each error key followed by " message," for each of its
    /// messages, with no separator between keys; e.g. name→{required:[x]} becomes "required x,".
    /// </summary>
    internal void Merge(Dictionary<string, string> output)
    {
        foreach (var field in this)
        {
            var fieldMessage = new StringBuilder();
            foreach (var errors in field.Value)
            {
                fieldMessage.Append(errors.Key);

                foreach (var message in errors.Value) fieldMessage.Append($" {message},");
            }

            output[field.Key] = fieldMessage.ToString();
        }
    }
}
