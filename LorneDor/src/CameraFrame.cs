namespace LorneDor
{
    public class CameraFrame
    {
        public string machine_name { get; set; }
        /// <summary>
        /// One 320x240 YUYV frame, 2 bytes a pixel; base64 in the JSON.
        /// </summary>
        public byte[] data { get; set; }
    }
}
