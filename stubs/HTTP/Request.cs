// Stands in for the HTTP client library (namespace HTTP): a request and the status of its response.
namespace HTTP
{
	public class Request
	{
		public Response response;
	}

	public class Response
	{
		public int status;
	}
}
