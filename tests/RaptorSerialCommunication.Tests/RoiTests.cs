/*
 * Checks that the OWL-320 writes its region of interest to registers, reads it back and clamps
 * oversized values. It also checks that the OWL-640 throws on both reading and writing Roi.
 */
using System;
using Euresys;
using Xunit;

namespace RaptorSerialCommunication.Tests
{
    public class RoiTests
    {
        [Fact]
        public void Owl320RoiReadsBackAsSetAndClamps()
        {
            Camera camera;
            CameraOwl320VIS raptor = Stand.Connect<CameraOwl320VIS>(out camera);
            raptor.Roi = new RoiStruct { width = 320, height = 256, offsetx = 0, offsety = 0 };
            // The full 320 by 256 frame lands in the four registers from 0xE4 of the Camera, taken
            // here as one slice.
            Assert.Equal(new byte[] { 0xC0, 0x00, 0x50, 0x7F }, new ArraySegment<byte>(camera.Registers, 0xE4, 4));

            RoiStruct roi = new RoiStruct { width = 160, height = 120, offsetx = 20, offsety = 10 };
            raptor.Roi = roi;
            Assert.Equal(roi, raptor.Roi);

            // Width and height are clamped to 320 and 256, which leave no room for an offset.
            raptor.Roi = new RoiStruct { width = 400, height = 300, offsetx = 40, offsety = 40 };
            Assert.Equal(new RoiStruct { width = 320, height = 256, offsetx = 0, offsety = 0 }, raptor.Roi);
        }

        [Fact]
        public void RoiIsNotAvailableBesideTheOwl320()
        {
            Camera camera;
            CameraOwl640 raptor = Stand.Connect<CameraOwl640>(out camera);
            // The getter lambda binds to the Func overload and the setter lambda to the Action
            // overload; Assert.Throws needs an exception of exactly type Exception in both.
            Exception e = Assert.Throws<Exception>(() => raptor.Roi);
            Assert.Equal("Roi not available for selected camera", e.Message);
            Assert.Throws<Exception>(() => raptor.Roi = new RoiStruct());
        }
    }
}
