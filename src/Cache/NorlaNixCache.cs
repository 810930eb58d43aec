/*
 * Caches values in the process-wide MemoryCache.Default, so every instance shares one store and
 * keys must be unique across the process. Each value is wrapped in a CacheModel that carries its
 * key and lifetime. The generic AutoCache overloads call Exists, then run the retriever and Add
 * only on a miss, and finally call Get. With a lifetime of zero or less nothing is stored, and
 * freshly retrieved data is wrapped and returned on every call.
 */
namespace NorlaNix.Core.Cache
{
  using NorlaNix.Core.Models;
  using System;
  using System.Runtime.Caching;

  public class NorlaNixCache
  {
    private ObjectCache Cache
    {
      get { return MemoryCache.Default; }
    }

    public CacheModel AutoCache(string cacheKey, Object data, int cacheTime)
    {
      if (cacheTime > 0)
      {
        // The expiry is absolute, not sliding: with cacheTime 10 the entry drops out ten minutes
        // after insertion, however often it is read.
        TimeSpan expiration = TimeSpan.FromMinutes(cacheTime);
        CacheItemPolicy policy = new CacheItemPolicy();
        policy.AbsoluteExpiration = DateTime.Now + expiration;

        CacheModel cacheModel = new CacheModel();
        cacheModel.Expiration = expiration;
        cacheModel.Key = cacheKey;
        cacheModel.Value = data;
        CacheItem item = new CacheItem(cacheKey, cacheModel);
        // When the key is already cached, AddOrGetExisting keeps the earlier entry and its expiry,
        // and the model built here is discarded; on a miss its item's Value is null, so the model
        // built here is returned.
        return (CacheModel)this.Cache.AddOrGetExisting(item, policy).Value ?? cacheModel;
      }
      else
        return GetCacheModelObject(cacheKey, data, cacheTime);
    }

    public CacheModel AutoCache<T>(string cacheKey, int cacheTime, Func<T> retriever)
    {
      if (cacheTime > 0)
      {
        // The retriever runs only on a miss, so a value cached earlier under the same key with
        // different parameters is returned unchanged.
        if (!Exists(cacheKey))
        {
          var data = retriever();
          Add(cacheKey, data, cacheTime);
        }
        return Get(cacheKey);
      }
      else
      {
        // Zero or negative minutes bypass the cache: the retriever runs every time and the model's
        // Expiration is zero or negative, so -5 gives minus five minutes.
        var data = retriever();
        return GetCacheModelObject(cacheKey, data, cacheTime);
      }
    }

    public CacheModel AutoCache<T1, TR>(string cacheKey, int cacheTime, Func<T1, TR> retriever, T1 param)
    {
      if (cacheTime > 0)
      {
        if (!Exists(cacheKey))
        {
          var data = retriever(param);
          Add(cacheKey, data, cacheTime);
        }
        return Get(cacheKey);
      }
      else
      {
        var data = retriever(param);
        return GetCacheModelObject(cacheKey, data, cacheTime);
      }
    }

    public CacheModel AutoCache<T1, T2, TR>(string cacheKey, int cacheTime, Func<T1, T2, TR> retriever, T1 param, T2 param2)
    {
      if (cacheTime > 0)
      {
        if (!Exists(cacheKey))
        {
          var data = retriever(param, param2);
          Add(cacheKey, data, cacheTime);
        }
        return Get(cacheKey);
      }
      else
      {
        var data = retriever(param, param2);
        return GetCacheModelObject(cacheKey, data, cacheTime);
      }
    }

    public CacheModel AutoCache<T1, T2, T3, TR>(string cacheKey, int cacheTime, Func<T1, T2, T3, TR> retriever, T1 param, T2 param2, T3 param3)
    {
      if (cacheTime > 0)
      {
        if (!Exists(cacheKey))
        {
          var data = retriever(param, param2, param3);
          Add(cacheKey, data, cacheTime);
        }
        return Get(cacheKey);
      }
      else
      {
        var data = retriever(param, param2, param3);
        return GetCacheModelObject(cacheKey, data, cacheTime);
      }
    }

    public CacheModel AutoCache<T1, T2, T3, T4, TR>(string cacheKey, int cacheTime, Func<T1, T2, T3, T4, TR> retriever, T1 param, T2 param2, T3 param3, T4 param4)
    {
      if (cacheTime > 0)
      {
        if (!Exists(cacheKey))
        {
          var data = retriever(param, param2, param3, param4);
          Add(cacheKey, data, cacheTime);
        }
        return Get(cacheKey);
      }
      else
      {
        var data = retriever(param, param2, param3, param4);
        return GetCacheModelObject(cacheKey, data, cacheTime);
      }
    }

    public CacheModel Get(string cacheKey)
    {
      // Returns null when the key is absent or expired, and the cast throws if the key holds
      // something other than a CacheModel.
      return (CacheModel)Cache[cacheKey];
    }

    public void Add(string cacheKey, Object data, int cacheTime)
    {
      CacheItemPolicy policy = new CacheItemPolicy();
      policy.AbsoluteExpiration = DateTime.Now.AddMinutes(cacheTime);

      var cacheModel = GetCacheModelObject(cacheKey, data, cacheTime);
      CacheItem item = new CacheItem(cacheKey, cacheModel);
      // Cache.Add leaves an existing entry under the same key in place rather than replacing it.
      this.Cache.Add(item, policy);
    }

    public bool Exists(string cacheKey)
    {
      return (Cache[cacheKey] != null);
    }

    public void Remove(string cacheKey)
    {
      if (Exists(cacheKey))
        Cache.Remove(cacheKey);
    }

    private static CacheModel GetCacheModelObject(string cacheKey, object data, int cacheTime)
    {
      TimeSpan expiration = TimeSpan.FromMinutes(cacheTime);
      CacheModel cacheModel = new CacheModel
      {
        Expiration = expiration,
        Key = cacheKey,
        Value = data
      };

      return cacheModel;
    }
  }
}
