#nullable enable
using ELBELIA.Alta.Services;


namespace ELBELIA.Alta;
