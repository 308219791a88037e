namespace LightBuzz.Kinect4Azure.Avateering { internal class NamespaceDoc { } }
