using System;
using Euresys;
using Xunit;

namespace RaptorSerialCommunication.Tests
{
    public class RoiTests
    {
        [Fact]
        public void RoiIsNotAvailableBesideTheOwl320()
        {
            Camera camera;
            CameraOwl640 raptor = Stand.Connect<CameraOwl640>(out camera);
            Exception e = Assert.Throws<Exception>(() => raptor.Roi);
            Assert.Equal("Roi not available for selected camera", e.Message);
            Assert.Throws<Exception>(() => raptor.Roi = new RoiStruct());
        }
    }
}
