/*
 * Holds a publisher's number and name, both set once in the constructor and only read afterwards;
 * each plate points to one through its Publisher property.
 */
namespace Garvelix.Aviation
{
    /// <summary>
    /// Who publishes airfield plates.
    /// </summary>
    public class AirfieldPlatePublisher
    {
        private int id;
        private string name;

        public AirfieldPlatePublisher(int id, string name)
        {
            this.id = id;
            this.name = name;
        }

        public int ID
        {
            get { return this.id; }
        }

        public string Name
        {
            get { return this.name; }
        }
    }
}
