namespace Symbian.Net
{
    using System;

    /// <summary>
    /// Nothing here completes the request, so it stays active. The scheduler is stopped from
    /// DoCancel, and Run only returns null.
    /// </summary>
    internal class StopSchedulerTask : ActiveIOTask
    {
        protected override void IssueRequest(CActive activeObject)
        {
            activeObject.ActiveObjectCancelled += new EventHandler(activeObject_ActiveObjectCancelled);
            activeObject.SetActive();
        }

        private void activeObject_ActiveObjectCancelled(object sender, EventArgs e)
        {
            //We need to handle errors in cancel to get the IOT to shutdown properly.
        }

        protected override object Run(Error status)
        {
            return null;
        }

        protected override void DoCancel()
        {
            ActiveScheduler.Stop();
        }
    }
}
