/*
 * Parallel list that scales every MeshSplitter piece toward one target scale, each piece with its
 * own random duration and its own random start delay.
 */
using UnityEngine;

namespace lemon {
    public class ChunksScaleInterpolation : ActionParallelList {

        public ChunksScaleInterpolation(MeshSplitter splitter, Vector3 end, float minDelay, float maxDelay, float minTime, float maxTime, Ease ease) {

            for (int i = 0; i < splitter.numPieces; ++i) {
                var scaleInterpolation = new ScaleInterpolation(splitter.pieces[i].transform, end, Random.Range(minTime, maxTime), ease);
                scaleInterpolation.useCurrentValueAsStart = true;
                float delay = Random.Range(minDelay, maxDelay);
                // A zero delay skips the DelayedAction wrapper; useCurrentValueAsStart makes each
                // piece scale from whatever scale it has at that moment.
                if (delay != 0)
                    Add(new DelayedAction(scaleInterpolation, delay));
                else
                    Add(scaleInterpolation);
            }
        }

    }
}
