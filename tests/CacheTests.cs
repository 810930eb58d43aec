/*
 * These tests drive NorlaNixCache through AutoCache, in its plain-value and retriever-delegate
 * forms, and through Add, Get, Exists and Remove. They check that a hit keeps the earlier entry,
 * that zero or negative minutes store nothing, and that a retriever runs only on a miss. Each test
 * uses its own keys.
 */
namespace NorlaNix.Core.Tests
{
  using NorlaNix.Core.Cache;
  using Xunit;

  public class CacheTests
  {
    private readonly NorlaNixCache cache = new NorlaNixCache();

    [Fact]
    public void AutoCacheStoresDataAndKeepsTheEarlierEntryOnAHit()
    {
      Assert.Equal("first", cache.AutoCache("auto-hit", "first", 10).Value);
      // The second call offers different data under the same key, and the first value comes back,
      // which shows the stored entry won.
      Assert.Equal("first", cache.AutoCache("auto-hit", "second", 10).Value);
      Assert.Equal("first", cache.Get("auto-hit").Value);
    }

    [Fact]
    public void AutoCacheWithZeroMinutesStoresNothing()
    {
      // With zero minutes the data is still returned, but Exists shows nothing was stored.
      Assert.Equal("data", cache.AutoCache("auto-zero", "data", 0).Value);
      Assert.False(cache.Exists("auto-zero"));
    }

    [Fact]
    public void RetrieverRunsOnlyOnAMiss()
    {
      int runs = 0;
      Assert.Equal(7, cache.AutoCache("retriever-hit", 10, (int a, int b) => { runs++; return a + b; }, 3, 4).Value);
      // This retriever would give 12 for 3 and 4. Getting 7 back, with runs still at 1, proves the
      // cached entry answered the call.
      Assert.Equal(7, cache.AutoCache("retriever-hit", 10, (int a, int b) => { runs++; return a * b; }, 3, 4).Value);
      Assert.Equal(1, runs);
    }

    [Fact]
    public void RetrieverRunsOnEveryCallWithoutMinutes()
    {
      int runs = 0;
      for (int i = 0; i < 2; i++)
        Assert.Equal(i + 1, cache.AutoCache("retriever-zero", -5, () => ++runs).Value);
      Assert.False(cache.Exists("retriever-zero"));
    }

    [Fact]
    public void RetrieverOverloadsHandOnTheirParameters()
    {
      Assert.Equal("a", cache.AutoCache("p1", 10, (string a) => a, "a").Value);
      // "abc" and "abcd" show the arguments reach the retriever in order.
      Assert.Equal("abc", cache.AutoCache("p3", 10, (string a, string b, string c) => a + b + c, "a", "b", "c").Value);
      Assert.Equal("abcd", cache.AutoCache("p4", 10, (string a, string b, string c, string d) => a + b + c + d, "a", "b", "c", "d").Value);
    }

    [Fact]
    public void AddGetExistsRemove()
    {
      cache.Add("entry", 42, 10);
      Assert.True(cache.Exists("entry"));
      Assert.Equal(42, cache.Get("entry").Value);
      cache.Remove("entry");
      Assert.False(cache.Exists("entry"));
      // Get on a removed key returns null, not an empty model.
      Assert.Null(cache.Get("entry"));
    }
  }
}
