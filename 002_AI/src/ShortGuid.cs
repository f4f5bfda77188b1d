/*
 * Wraps a Guid with a 22-character text form: its 16 bytes in base64, '/' and '+' swapped for '_'
 * and '-', trailing padding cut.
 */
using System;

/// <summary>A Guid written as 22 URL-safe base64 characters.</summary>
public readonly struct ShortGuid
{
    public readonly Guid guid;
    public readonly string value;

    public ShortGuid(Guid g)
    {
        guid = g;
        value = Convert.ToBase64String(g.ToByteArray()).Replace("/", "_").Replace("+", "-").Substring(0, 22);
    }

    public static ShortGuid NewGuid() => new ShortGuid(Guid.NewGuid());

    public override string ToString() => value;
}
