/*
 * Wraps the outcome of one HTTP request. It holds either a result string or an error, together
 * with the response status, the request itself and a tag supplied by the caller.
 */
using SimpleJson;
using UnityEngine;
using HTTP;
using BestHTTP;

namespace Restifizer {
	public class RestifizerResponse
	{
	    public bool IsList = false;
		public bool HasError;
		public string Result;
		public RestifizerError Error;
		public int Status;
        public string Tag;
	    public HTTP.Request Request;

		public RestifizerResponse(HTTP.Request request,string result, string tag)
		{
		    IsList = false;
            Status = request.response.status;
			Result = result;
			HasError = false;
		    Request = request;
            Tag = tag;

		}

		/// <summary>
		/// This error form leaves Result null and keeps IsList at its field default of false.
		/// </summary>
		public RestifizerResponse(HTTP.Request request, RestifizerError error, string tag)
		{
		    Status =  request.response.status;
			HasError = true;
			Error = error;
            Request = request;
            Tag = tag;
		}

	}
}
