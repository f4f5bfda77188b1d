/*
 * Response with a status code and data that holds an array of client version entries.
 */
using System;

[ResponseFastParse]
[Serializable]
public struct ClientResponse
{
	public int status;

	public ClientResponse.Data data;

	[Serializable]
	public struct Client
	{
		public string version;
	}

	[Serializable]
	public struct Data
	{
		public ClientResponse.Client[] client;
	}
}
