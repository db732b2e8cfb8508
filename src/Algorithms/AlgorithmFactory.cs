/*
 * Maps interface types to factory delegates in one static table seeded with defaults for the
 * dispersion and damage models. Register adds or replaces an entry, and Create builds from it.
 */
using System;
using System.Collections.Generic;

namespace CounterDrone.Core.Algorithms;

/// <summary>
/// 算法工厂 — 注册算法接口与实现类的映射
/// </summary>
public static class AlgorithmFactory
{
    private static readonly Dictionary<Type, Func<object>> _registry = new()
    {
        [typeof(ICloudDispersionModel)] = () => new GaussianPuffDispersion(),
        [typeof(IDamageModel)] = () => new DamageModelRouter(),
    };

    public static void Register<TInterface>(Func<object> factory)
    {
        _registry[typeof(TInterface)] = factory;
    }

    /// <summary>
    /// Each call runs the factory again, so callers get a new instance. If the factory returns an
    /// object not of type T, the cast throws InvalidCastException.
    /// </summary>
    public static T Create<T>() where T : class
    {
        if (_registry.TryGetValue(typeof(T), out var factory))
            return (T)factory();
        throw new InvalidOperationException($"No implementation for {typeof(T).Name}");
    }
}
