using System.Linq;
using System.Xml;
using System.IO;

namespace Gymnast
{
    //base for an object that reads in data from recording and plays it back.
    abstract class ReplayableObject
    {
        //get a time range [between previous and current, exclusive on previous, inclusive on current] and modify data for current time from a series of keyframes
        public abstract void setTime(float previoustime, float currenttime);

        //Add another keyframe.
        public abstract void addKeyframe(float currentTime);

        //Remove all keyframes.
        public abstract void clearKeyframes();

        //build XML nodes for serialization
        public abstract XmlElement serializeToXml(XmlDocument doc);

        //set up our data from a set of keyframes stored in XML
        //returns the maximum time index we have keyframes for.
        public abstract float buildFromXml(XmlElement elem);

        //return the length of the data we'll store in the binary file.
        public abstract uint getBinaryLength();

        //write keyframes to binary.
        public abstract void serializeToBinary(BinaryWriter writer);

        //read keyframes from binary.
        public abstract float buildFromBinary(BinaryReader reader, uint length);

        //get name of target object
        public abstract string getName();


    }
}
