/*
 * Estimates the origin pose that maps marker-space poses into AR space from paired observations.
 * OnPose keeps a pair only if the AR position moved at least the frame threshold since the last
 * kept sample. After a full buffer it calls _updateOrigin and then empties both buffers.
 * _updateOrigin adds pairwise scale ratios to a list that grows across batches until Reset. When
 * those scales agree within the STD limit, it takes their median, scales the marker positions and
 * computes one origin per pair. The origin nearest the mean position goes to the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlator.SDK.Util;
using UnityEngine;

namespace Zenlator.MobileSDK.Tools
{
    public class MarkerPoseEstimator
    {
        public const int DefaultBufferSize = 15;
        public const float DefaultMaxSTD = 0.25f;
        public const float DefaultScaleDistanceTh = 0.075f;
        public const float DefaultFrameDistanceTh = 0.025f;

        private int _bufferSize;
        private float _scaleDistanceTh;
        private float _frameDistanceTh;
        private float _maxSTD;
        /// <summary>
        /// Called from within OnPose, and only when a scale estimate passes the STD check.
        /// </summary>
        private readonly Action<Pose> _onOriginPose;
        private CircularBuffer<Pose> _markerPoses;
        private CircularBuffer<Pose> _arPoses;

        /// <summary>
        /// Not emptied after each batch, so scale samples from earlier buffers keep contributing
        /// until Reset.
        /// </summary>
        private readonly List<float> _scales = new List<float>();

        public MarkerPoseEstimator(Action<Pose> onOriginPose)
        {
            _onOriginPose = onOriginPose;
            // Each tuning value can be overridden through stored preferences and otherwise falls
            // back to the default constant above.
            _bufferSize = ZenlatorPrefs.GetInt("BufferSize", DefaultBufferSize);
            _maxSTD = ZenlatorPrefs.GetFloat("MaxSTD", DefaultMaxSTD);
            _scaleDistanceTh = ZenlatorPrefs.GetFloat("ScaleDistanceTh", DefaultScaleDistanceTh);
            _frameDistanceTh = ZenlatorPrefs.GetFloat("FrameDistanceTh", DefaultFrameDistanceTh);

            _markerPoses = new CircularBuffer<Pose>(_bufferSize);
            _arPoses = new CircularBuffer<Pose>(_bufferSize);
        }

        public void OnPose(Pose markerPose, Pose arPose)
        {
            // If the AR Pose does not differ enough from last, discard the sample
            if (_arPoses.Count != 0 &&
                (_arPoses[-1].position - arPose.position).magnitude < _frameDistanceTh) return;

            // Add pose to buffer
            _markerPoses.Add(markerPose);
            // Both buffers are always added to together, so their indices stay paired for the Zip
            // in _updateOrigin.
            _arPoses.Add(arPose);

            // If the buffer is full, try to estimate model pose
            if (_markerPoses.Count >= _bufferSize)
            {
                // Update origin pose
                _updateOrigin();

                // Clear buffer
                _markerPoses.Clear();
                // The buffers are emptied whether or not an origin was reported, so the next
                // attempt needs a fresh full buffer of samples.
                _arPoses.Clear();
            }
        }

        private void _updateOrigin()
        {
            // Only pairs whose AR positions lie more than the scale distance threshold (0.075 by
            // default) apart yield a scale sample. Closer pairs would divide small, noisy distances.
            _scales.AddRange(_markerPoses
                            .Zip(_arPoses, (mPose, aPose) => new {mPose, aPose})
                            .MakePairs()
                            .Where(pair => (pair.Item1.aPose.position - pair.Item2.aPose.position).magnitude > _scaleDistanceTh)
                            .Select(pair => _getScale(pair.Item1.mPose, pair.Item1.aPose, pair.Item2.mPose, pair.Item2.aPose))
                            .ToList());
                
            // If every pair was closer than the scale threshold, no scale exists yet and no origin
            // is reported.
            if (!_scales.Any()) return;

            var std = _scales.STD();
            Debug.Log($"Trying scale update with STD: {std}");
            // Accumulated scales must agree within the maximum standard deviation (0.25 by default)
            // before any origin is reported.
            if (std > _maxSTD) return;

            // The median is used, so a few outlier ratios do not shift the scale.
            var scale = _scales.Median();
            Debug.Log($"Scale update\n\tSTD: {std}\n\tMedian: {scale}\n\tMean: {_scales.Average()}");

            // Each marker pose, after scaling, satisfies ar = origin * marker, so origin = ar *
            // marker⁻¹ gives one origin candidate per pair.
            var poses = _markerPoses
                       .Select(pose =>
                                {
                                    pose.position *= scale;
                                    return pose;
                                })
                       .Zip(_arPoses, (mPose, aPose) => new {mPose, aPose})
                       .Select(tuple => tuple.aPose.ToMatrix() * tuple.mPose.ToMatrix().inverse)
                       .Select(pose => pose.ToPose())
                       .ToList();

            // Use mean pose position to remove incoherent poses
            Vector3 meanPosition = poses.Select(pose => pose.position).Average();
            // From the candidates, the single pose closest to their mean position is picked rather
            // than an averaged pose, which keeps its rotation intact.
            var bestPose = poses.MinBy(pose => (pose.position - meanPosition).magnitude);

            _onOriginPose(bestPose);
        }

        public void Reset()
        {
            // Clearing the scale list here is the only way to drop the accumulated scales.
            _arPoses?.Clear();
            _markerPoses?.Clear();
            _scales.Clear();
        }

        private static float _getScale(Pose marker0, Pose ar0, Pose marker1, Pose ar1)
        {
            var arDistance = (ar0.position - ar1.position).magnitude;
            var markerDistance = (marker0.position - marker1.position).magnitude;
            // The scale is the ratio of AR distance to marker distance. For example, 0.3 apart in
            // AR and 0.15 apart in marker space give a scale of 2.
            return arDistance / markerDistance;
        }
    }
}
