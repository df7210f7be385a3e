// Stands in for the progress bar asset's ProgressBarBehaviour (ProgressBar): it holds its value (a
// percentage), moves the shown value to it over the frames at FillSpeed, and raises OnCompleteMethods
// when the shown value reaches full. The scene wires OnCompleteMethods (for the exp bar: MainGUI's
// onExpBarFillComplete). Nothing is drawn.
using UnityEngine;
using UnityEngine.Events;

namespace ProgressBar
{
    [System.Serializable]
    public class ProgressBarFiller
    {
        // The filler's width when the bar is full.
        public float MaxWidth = 100f;
    }

    public class ProgressBarBehaviour : MonoBehaviour
    {
        public const float Full = 100f;

        public ProgressBarFiller FillerInfo = new ProgressBarFiller();
        public UnityEvent OnCompleteMethods = new UnityEvent();
        // Percent per second the shown value moves.
        public float FillSpeed = 100f;

        float target;
        float shown;
        bool completeRaised;

        public float Value { get { return shown; } }
        public float TargetValue { get { return target; } }
        public string Text { get; private set; }
        public float CurrentTextValue { get; private set; }
        public float MaximumTextValue { get; private set; }

        public void SetCurrentValue(float percent)
        {
            SetFillerSizeAsPercentage(percent);
        }

        public void SetFillerSizeAsPercentage(float percent)
        {
            target = Mathf.Clamp(percent, 0f, Full);
        }

        // Sets the filler's width at once.
        public void SetFillerSize(float width)
        {
            target = FillerInfo.MaxWidth <= 0f ? 0f : Mathf.Clamp(width / FillerInfo.MaxWidth * Full, 0f, Full);
            shown = target;
        }

        public void ResetBarValues()
        {
            target = 0f;
            shown = 0f;
            completeRaised = false;
        }

        public void SetText(string text)
        {
            Text = text;
        }

        public void SetCurrentTextValue(float value)
        {
            CurrentTextValue = value;
        }

        public void SetMaximumTextValue(float value)
        {
            MaximumTextValue = value;
        }

        void Update()
        {
            shown = Mathf.MoveTowards(shown, target, FillSpeed * Time.deltaTime);
            if (shown < Full)
            {
                completeRaised = false;
            }
            else if (!completeRaised)
            {
                completeRaised = true;
                OnCompleteMethods.Invoke();
            }
        }
    }
}
