using System;
using System.Collections.Generic;

namespace Garvelix.Aviation.Weather.Forecasts
{
    /// <summary>
    /// A "model" of a weather forecast simulation run: a set of forecast epochs produced together.
    /// </summary>
    public class WeatherForecastModel
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="produced"></param>
        /// <param name="path"></param>
        /// <param name="epochs">A list of models over time.</param>
        public WeatherForecastModel(DateTime produced, string path, List<ModelEpoch> epochs)
        {
            this.produced = produced;
            this.path = path;
            // The list is kept as given. Epochs added to it later do not reach the lookup table,
            // so GetEpoch will not find them.
            this.epochs = epochs;

            this.epochsByValidTime = new Dictionary<DateTime, ModelEpoch>();
            foreach (ModelEpoch epoch in epochs)
            {
                // DateTime equality compares ticks only, not Kind. With duplicate valid times, the
                // later epoch wins here while Epochs keeps both.
                this.epochsByValidTime[epoch.ValidTime] = epoch;
            }
        }

        /// <summary>
        /// Returns the model epoch valid at exactly the specified time, or null if there is none.
        /// </summary>
        public ModelEpoch GetEpoch(DateTime validTime)
        {
            ModelEpoch epoch;
            
            // Only an exact time matches. ValidDuration is not used to find the epoch covering a
            // time.
            if (this.epochsByValidTime.TryGetValue(validTime, out epoch))
            {
                return epoch;
            }

            return null;
        }

        private DateTime produced;
        private string path;
        private List<ModelEpoch> epochs;
        private Dictionary<DateTime, ModelEpoch> epochsByValidTime;

        /// <summary>
        /// Returns the date of this forecast model series production.
        /// </summary>
        public DateTime Produced
        {
            get { return this.produced; }
        }

        /// <summary>
        /// Returns the path of this model.
        /// </summary>
        public string Path
        {
            get { return this.path; }
        }

        /// <summary>
        /// Returns the list of model epochs.
        /// </summary>
        public List<ModelEpoch> Epochs
        {
            get { return this.epochs; }
        }
    }

    /// <summary>
    /// An epoch as it applies to weather models data: a collection of grid files to be loaded again
    /// and again as the viewer moves through time.
    /// </summary>
    public class ModelEpoch
    {
        private DateTime validTime;
        private TimeSpan validDuration;
        private List<ModelEpochFile> files;
        private Dictionary<string, ModelEpochFile> filesByName;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="validTime">Time forecast is valid for, UTC.</param>
        /// <param name="validDuration">Duration the forecast is valid for.</param>
        public ModelEpoch(DateTime validTime, TimeSpan validDuration)
        {
            this.validTime = validTime;
            this.validDuration = validDuration;
            this.files = new List<ModelEpochFile>();
            // The cache ignores case and starts empty. It is filled lazily by GetFile.
            this.filesByName = new Dictionary<string, ModelEpochFile>(StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Returns the model epoch's file with the specified path, or null if there is none.
        /// </summary>
        public ModelEpochFile GetFile(string filename)
        {
            ModelEpochFile modelEpochFile;

            // A null filename throws ArgumentNullException from the dictionary.
            if (this.filesByName.TryGetValue(filename, out modelEpochFile))
            {
                return modelEpochFile;
            }

            foreach (ModelEpochFile mef in this.Files)
            {
                // The scan ignores case, as the cache does.
                if (string.Equals(mef.Path, filename, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Cached entries are never removed, so a file later taken out of Files is
                    // still returned.
                    this.filesByName[filename] = mef;
                    return mef;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the time this model is valid for, in UTC.
        /// </summary>
        public DateTime ValidTime
        {
            get { return this.validTime; }
        }

        /// <summary>
        /// Returns the duration this model is valid for.
        /// </summary>
        public TimeSpan ValidDuration
        {
            get { return this.validDuration; }
        }

        /// <summary>
        /// Returns the files for this model.
        /// </summary>
        public List<ModelEpochFile> Files
        {
            get { return this.files; }
        }
    }

    /// <summary>
    /// The forecasts have epoch files, which are files containing gridded layers of data.
    /// </summary>
    public class ModelEpochFile
    {
        private ModelEpochFileType type;
        private string layer;
        private string path;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="type"></param>
        /// <param name="layer"></param>
        /// <param name="path"></param> 
        public ModelEpochFile(ModelEpochFileType type, string layer, string path)
        {
            this.type = type;
            this.layer = layer;
            this.path = path;
        }

        /// <summary>
        /// The type of model epoch file.
        /// </summary>
        public ModelEpochFileType Type
        {
            get { return this.type; }
        }

        /// <summary>
        /// The layer to view in the model epoch file.
        /// </summary>
        public string Layer
        {
            get { return this.layer; }
        }

        /// <summary>
        /// Path to the model epoch file.
        /// </summary>
        public string Path
        {
            get { return this.path; }
        }
    }
}
