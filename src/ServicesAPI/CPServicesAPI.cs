using UnityEngine;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using Restifizer;
using Restifizer.RestServiceAPI;
using FOOM;
using HTTP;
using BestHTTP;
using SmartLocalization;

namespace ServicesAPI
{
}
