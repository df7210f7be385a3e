// Stands in for the Spine Unity components (Spine.Unity): SkeletonAnimation (a scene object) and
// SkeletonGraphic (a UI graphic) give their animation state the frame time, scaled by timeScale.
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
    public class SkeletonAnimation : MonoBehaviour
    {
        public float timeScale = 1f;

        readonly AnimationState animationState = new AnimationState();
        readonly Skeleton animationSkeleton = new Skeleton();

        public AnimationState state { get { return animationState; } }

        public Skeleton skeleton { get { return animationSkeleton; } }

        void Update()
        {
            animationState.Update(Time.deltaTime * timeScale);
        }
    }

    public class SkeletonGraphic : MaskableGraphic
    {
        public float timeScale = 1f;

        readonly AnimationState animationState = new AnimationState();
        readonly Skeleton animationSkeleton = new Skeleton();

        public AnimationState AnimationState { get { return animationState; } }

        public Skeleton Skeleton { get { return animationSkeleton; } }

        void Update()
        {
            animationState.Update(Time.deltaTime * timeScale);
        }
    }
}
