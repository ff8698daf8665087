/*
 * Registers a sealed subclass of CloudProjectManager through three Injectable attributes: once as
 * itself with InjectAs.Singleton, and as ICloudMapProjectManager and ICloudProjectManager with
 * InjectAs.ForwardSingleton. It adds no behaviour of its own and hands its token provider and
 * logger to the base constructor.
 */
using ELBELIA.Alta.Cloud;
using ELBELIA.Alta.Managers;
using ELBELIA.Alta.Storage;
using DorneBex.Core;
using DorneBex.DataSync;
using Microsoft.Datasync.Client;
using Microsoft.Extensions.Logging;
using System.Net.Http;
using System.Runtime.CompilerServices;

namespace ELBELIA.Alta.Managers;

[Injectable<ICloudMapProjectManager>(InjectAs.ForwardSingleton)]
[Injectable<ICloudProjectManager>(InjectAs.ForwardSingleton)]
[Injectable(InjectAs.Singleton)]
public sealed class CloudMapProjectManager : CloudProjectManager, ICloudMapProjectManager
{
	public CloudMapProjectManager(IAuthorizationTokenProvider authorizationTokenProvider, ILogger<CloudProjectManager> logger) : base(authorizationTokenProvider, logger)
	{
	}
}
