// Stand-in for the CodeTitans.JSon library: its writer hands on to System.Text.Json.
using System;

namespace CodeTitans.JSon
{
	public class JSonWriter : IDisposable
	{
		string json = "";

		public void Write(object value)
		{
			json += System.Text.Json.JsonSerializer.Serialize(value);
		}

		public override string ToString()
		{
			return json;
		}

		public void Dispose()
		{
		}
	}
}
