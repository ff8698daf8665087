/*
 * Choices for answering a sync failure; NotSet is first, so default zero means no answer.
 */
#nullable enable

using ELBELIA.Alta.Map;

namespace ELBELIA.Alta;

internal enum SyncFailureUserResponse
{
    NotSet,
    DiscardAll,
    RetryAll,
    Abort,
}
