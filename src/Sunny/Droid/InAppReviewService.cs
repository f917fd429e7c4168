/*
 * Starts the Play in-app review flow and reports outcomes through an optional callback, always
 * with a null second argument. The review manager and the review-flow request are both checked for
 * null, and each null is reported as Error. Otherwise completion is handed to an
 * OnCompleteListener built with the manager and the callback.
 */
using Android.OS;
using Com.Google.Android.Play.Core.Review;
using NorsaVo.Droid;
using NorsaVo.Services;

namespace Sunny.Droid
{
    public class InAppReviewService : IInAppReview
    {
        public void LaunchReview(InAppReviewResultCallback inAppReviewResultCallback)
        {
            // Before Lollipop no review is shown, yet the callback still receives Success, so
            // callers go on as if it had run.
            if(Build.VERSION.SdkInt < BuildVersionCodes.Lollipop)
            {
                if(inAppReviewResultCallback != null)
                {
                    inAppReviewResultCallback.Invoke(InAppReviewResult.Success, null);
                }
                return;
            }
            var reviewManager = ReviewManagerFactory.Create(global::Android.App.Application.Context);
            if (reviewManager != null)
            {
                var requestReviewFlow = reviewManager.RequestReviewFlow();
                if (requestReviewFlow != null)
                {
                    requestReviewFlow.AddOnCompleteListener(new OnCompleteListener(reviewManager, inAppReviewResultCallback));
                }
                else
                {
                    if (inAppReviewResultCallback != null)
                    {
                        inAppReviewResultCallback.Invoke(InAppReviewResult.Error, null);
                    }
                }
            }
            else
            {
                if (inAppReviewResultCallback != null)
                {
                    inAppReviewResultCallback.Invoke(InAppReviewResult.Error, null);
                }
            }
        }
    }
}
