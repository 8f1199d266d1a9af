/*
 * Declares a contract that supplies a client id, a client secret and an access token as strings.
 */
using System.Linq.Expressions;
using UnityEngine;


namespace Restifizer{
	public interface RestifizerParams
	{
		string GetClientId();
		string GetClientSecret();
		string GetAccessToken();
	}

}
