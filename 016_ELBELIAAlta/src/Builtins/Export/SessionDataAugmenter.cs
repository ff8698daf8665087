/*
 * Wraps a row enumerator and adds session columns to the end of each row. The added values come
 * from a cache of JSON objects keyed by the row's SessionId value. Current copies the base row on
 * every read, so the base rows are never changed. MoveNext, Reset and Dispose are passed straight
 * to the base enumerator.
 */
using Newtonsoft.Json.Linq;
using System.Collections;

namespace ELBELIA.Alta.Builtins.Export;

public class SessionDataAugmenter : IEnumerator<IList<string>>
{
	private readonly IEnumerator<IList<string>> _baseEnumerator;
	private readonly Dictionary<string, JObject> _sessionDataCache;
	private readonly List<string> _sessionHeaderKeys;
	private readonly int _sessionIdIndex;

	private const int IndexNotFound = -1;

	public SessionDataAugmenter(
		IEnumerator<IList<string>> baseEnumerator,
		Dictionary<string, JObject> sessionDataCache,
		List<string> sessionHeaderKeys,
		List<string> baseHeader)
	{
		_baseEnumerator = baseEnumerator;
		_sessionDataCache = sessionDataCache;
		_sessionHeaderKeys = sessionHeaderKeys;
		// IndexOf gives -1 when the header has no "SessionId" column, and then every row gets
		// blank session columns.
		_sessionIdIndex = baseHeader.IndexOf("SessionId");
	}

	public IList<string> Current
	{
		get
		{
			var record = new List<string>(_baseEnumerator.Current);
			var sessionId = _sessionIdIndex != IndexNotFound && record.Count > _sessionIdIndex
				? record[_sessionIdIndex]
				: null;

			if (string.IsNullOrEmpty(sessionId) ||
				!_sessionDataCache.TryGetValue(sessionId, out var sessionData))
			{
				// Empty padding keeps each row as wide as the extended header even when there is
				// no session or no cached data.
				record.AddRange(Enumerable.Repeat(string.Empty, _sessionHeaderKeys.Count));
				return record;
			}

			// Values follow the order of _sessionHeaderKeys, and any key missing from the session
			// object becomes an empty string.
			record.AddRange(_sessionHeaderKeys.Select(key =>
				sessionData.TryGetValue(key, out var token) ? token.ToString() : string.Empty));

			return record;
		}
	}

	object IEnumerator.Current => Current;

	public void Dispose() => _baseEnumerator.Dispose();
	public bool MoveNext() => _baseEnumerator.MoveNext();
	public void Reset() => _baseEnumerator.Reset();
}
