/*
 * Player reply type for a new user name, with no fields.
 */
using Newtonsoft.Json;

[ResponsePlayer]
public class NewUserNameResponse
{
}
