/*
 * Response type with no fields and no attributes.
 */
using Newtonsoft.Json;

public class NullResponse
{
}
