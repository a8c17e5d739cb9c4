/*
 * Draws a static point cloud as particles in the attached particle system. Init subscribes to the
 * cloud's point-added and clear events. Each batch of new points is appended after at most the
 * last 100 existing particles. A coroutine started in Start resets lifetimes in chunks so that
 * particles stay alive. OnDestroy unsubscribes, stops the loop and clears the particles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuanoNix.Util;
using Zenlator.MobileSDK;
using UnityEngine;
using Void = QuanoNix.Util.Void;

public class StaticPointCloudDrawer : MonoBehaviour
{
    /// <summary>
    /// The number of particles whose lifetime is reset on each pass of the refresh loop.
    /// </summary>
    private const int MaxParticlesRefreshPerFrame = 100;
    /// <summary>
    /// At most this many existing particles survive each addition. The others are dropped.
    /// </summary>
    private const int MaxRemainingParticles = 100;
    private StaticPointCloud _pointCloud;
    private ParticleSystem _particleSystem;

    private void Start()
    {
        _particleSystem = GetComponent<ParticleSystem>();
        StartCoroutine(RefreshParticlesLoop());
    }

    private void OnDestroy()
    {
        if (_pointCloud != null)
        {
            _pointCloud.OnPointsAdded -= OnPointsAdded;
            _pointCloud.OnClear -= OnClear;
        }

        StopAllCoroutines();
        _particleSystem.Clear();
    }

    public void Init(StaticPointCloud pointCloud)
    {
        _pointCloud = pointCloud;
        _pointCloud.OnPointsAdded += OnPointsAdded;
        _pointCloud.OnClear += OnClear;
    }

    private bool OnPointsAdded(CloudPoint[] addedPoints)
    {
        // Example: with 250 live particles and 40 new points, 100 are kept, so the new array has
        // 140 slots.
        var lastParticlesCount = _particleSystem.particleCount > MaxRemainingParticles ? MaxRemainingParticles : _particleSystem.particleCount; 
        
        var lastParticles = new ParticleSystem.Particle[_particleSystem.particleCount];
        _particleSystem.GetParticles(lastParticles);

        // Get previous particles
        var particles = new ParticleSystem.Particle[lastParticlesCount + addedPoints.Length];
        
        // Copies the last lastParticlesCount entries of the fetched array. With 250 particles, the
        // copy starts at index 150.
        Array.Copy(
            sourceArray: lastParticles, 
            sourceIndex: lastParticles.Length - lastParticlesCount,
            destinationArray: particles,
            destinationIndex: 0,
            length: lastParticlesCount
        );

        var baseSize = _particleSystem.main.startSize.constant;

        for (int i = 0; i < addedPoints.Length; ++i)
        {
            var point = addedPoints[i];
            var particleIndex = i + lastParticlesCount;
            
            particles[particleIndex].startColor = point.Color;
            particles[particleIndex].startSize = baseSize;
            particles[particleIndex].position = point.Position;
            // New points get a 10 second lifetime, the same value the refresh loop writes back.
            particles[particleIndex].remainingLifetime = 10f;
        }

        _particleSystem.SetParticles(particles);
        
        return false;
    }
    
    /// <summary>
    /// Also restarts the refresh loop from the first particle, so particles added after a clear
    /// are refreshed too.
    /// </summary>
    private bool OnClear(Void v)
    {
        StopAllCoroutines();
        _particleSystem.Clear();
        StartCoroutine(RefreshParticlesLoop());
        return false;
    }

    private IEnumerator RefreshParticlesLoop()
    {
        var index = 0;

        while (true)
        {
            var particles = new ParticleSystem.Particle[_particleSystem.particleCount];
            _particleSystem.GetParticles(particles);
            
            var i = index;
            // Refreshes only from index up to index + 99, capped at the current count. With 250
            // particles, passes cover 0 to 99, 100 to 199 and 200 to 249, then wrap back to 0.
            while (i < Math.Min(index + MaxParticlesRefreshPerFrame, _particleSystem.particleCount))
            {
                particles[i].remainingLifetime = 10f;
                ++i;
            }
            
            // All particles are written back, but only this chunk has had its lifetime changed.
            _particleSystem.SetParticles(particles);
            
            index += MaxParticlesRefreshPerFrame;

            if (index >= _particleSystem.particleCount)
            {
                index = 0;
            }
            
            // One chunk is refreshed every two seconds.
            yield return new WaitForSeconds(2.0f);
        }
    }
}
