/*
 * Generic holder pairing a string-keyed content dictionary with one default entry.
 */
using System.Collections.Generic;

public class ContentMatrix<T> where T : ILocalContent{
    public Dictionary<string, T> dict;
    public T en;
}
