using System;

namespace Garvelix.Aviation.Managers
{
    /// <summary>
    /// A class that provides an implementation of an options class that provides means of buffering updates to improve
    /// performance, since some options can cause very heavy calculation load (related to the rebuilding of graphics
    /// paths).
    /// </summary>
    public abstract class BufferedOptions
    {
        int changeLevel;
        int changeCount;

        /// <summary>
        /// Creates a new <see cref="BufferedOptions"/> instance.
        /// </summary>
        protected BufferedOptions()
        {
        }

        /// <summary>
        /// An event which is fired whenever the options have changed.
        /// </summary>
        public event EventHandler OptionsChanged;

        /// <summary>
        /// Begins a set of changes to the options class.
        /// </summary>
        /// <remarks>
        /// This method, as well as <see cref="EndChanges"/>, can be used to make multiple changes to the options
        /// class, and only have the OptionsChanged event fired once after all the changes are made, which can
        /// be used to greatly improve performance in some cases.
        ///
        /// This method supports nested calls.
        /// </remarks>
        public void BeginChanges()
        {
            // The change counter is reset only at the outermost BeginChanges, so nested blocks
            // share one count.
            if (changeLevel == 0)
            {
                changeCount = 0;
            }

            changeLevel++;
        }

        /// <summary>
        /// Ends a set of changes to the options class.
        /// </summary>
        /// <remarks>
        /// This method, as well as <see cref="BeginChanges"/>, can be used to make multiple changes to the options
        /// class, and only have the OptionsChanged event fired once after all the changes are made, which can
        /// be used to greatly improve performance in some cases. If no changes are made while a set of changes is
        /// ended using these methods, the OptionsChanged event will not be fired.
        ///
        /// This method supports nested calls, and only the outermost block of change begins
        /// and ends will cause the event to be fired.
        /// </remarks>
        public void EndChanges()
        {
            changeLevel--;

            // Having more EndChanges than BeginChanges throws, but changeLevel is already negative
            // at that point and stays that way.
            if (changeLevel < 0)
            {
                throw new InvalidOperationException();
            }

            if (changeLevel == 0)
            {
                // The event is raised once, at the outermost EndChanges, and only if at least one
                // change was reported during the block.
                if (changeCount > 0)
                {
                    OnOptionsChanged(EventArgs.Empty);
                }

                changeCount = 0;
            }
        }

        /// <summary>
        /// Raises the OptionsChange event.
        /// </summary>
        protected virtual void OnOptionsChanged(EventArgs e)
        {
            if (OptionsChanged != null)
            {
                OptionsChanged(this, e);
            }
        }

        /// <summary>
        /// Notifies that a property changed.
        /// </summary>
        /// <remarks>
        /// If the OptionsChanged event is not currently being buffered using the BeginChanges and
        /// EndChanges methods, it will be raised immediately.
        /// </remarks>
        protected void NotifyPropertyChanged()
        {
            // Outside a change block, every notification raises the event immediately.
            if (changeLevel == 0)
            {
                OnOptionsChanged(EventArgs.Empty);
            }
            else
            {
                changeCount++;
            }
        }
    }
}
