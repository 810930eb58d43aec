/*
 * The wrapper NorlaNixCache stores for each cached value: its key, the value, and the lifetime it
 * was cached for.
 */
namespace NorlaNix.Core.Models
{
  using System;

  public class CacheModel
  {
    public string Key { get; set; }

    public Object Value { get; set; }

    public TimeSpan Expiration { get; set; }
  }
}
