// Stand-in for the Dentsply Sirona DSIO SDKs: the modality service client (sensors, acquisition
// sessions, images) and the filters service client. No service or sensor exists here: one
// simulated sensor is listed; an enabled acquisition session exposes after half a second and
// holds a plain generated grayscale PNG a second later, then one more every two seconds. The
// filters stretch the image's contrast by the requested sharpness.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DSIO.Filters.Api.Sdk.Types.V1;
using DSIO.Modality.Api.Sdk.Types.V1;

namespace DSIO.Modality.Api.Sdk.Types.V1
{
    public class DeviceInfo
    {
        public string DeviceId { get; set; }
        public string Name { get; set; }
    }

    public class SensorInfo
    {
        public string SerialNumber { get; set; }
        /// <summary>Supreme, Velocity or Select.</summary>
        public string Family { get; set; }
        /// <summary>Pixel size in microns.</summary>
        public double PixelSize { get; set; }
    }

    public class AcquisitionSessionInfo
    {
        public string DeviceId { get; set; }
        public string ClientName { get; set; }
    }

    public class AcquisitionSession
    {
        public string SessionId { get; set; }
        public string DeviceId { get; set; }
    }

    public class AcquisitionInfo
    {
        public bool Enable { get; set; }
    }

    public class AcquisitionStatus
    {
        public bool IsEnabled { get; set; }
        public bool IsExposing { get; set; }
        public string Error { get; set; }
    }

    public class ImageInfo
    {
        public string ImageId { get; set; }
    }
}

namespace DSIO.Modality.Api.Sdk.Client.V1
{
    public class ServiceProxy
    {
        private const string DeviceId = "sirona-standin-1";

        internal class Session
        {
            public AcquisitionSession Info;
            public DateTime? EnabledAt;
        }

        internal static readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();

        private bool _authenticated;

        public void SetBasicAuthenticationHeader(string userName, string key) => _authenticated = !string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(key);

        public Task<bool> IsServiceAvailable() => Task.FromResult(_authenticated);

        public Task<IEnumerable<DeviceInfo>> GetAllDevices() =>
            Task.FromResult<IEnumerable<DeviceInfo>>(new[] { new DeviceInfo { DeviceId = DeviceId, Name = "Stand-in Sensor" } });

        public Task<SensorInfo> GetSensor(string deviceId) =>
            Task.FromResult(deviceId == DeviceId ? new SensorInfo { SerialNumber = "SIRONA-STANDIN", Family = "Supreme", PixelSize = 18.5 } : null);

        public Task<IEnumerable<AcquisitionSession>> GetAcquisitionSessions(string deviceId)
        {
            lock (Sessions)
            {
                return Task.FromResult<IEnumerable<AcquisitionSession>>(Sessions.Values.Where(s => s.Info.DeviceId == deviceId).Select(s => s.Info).ToArray());
            }
        }

        public Task<bool> DeleteAcquisitionSession(string sessionId)
        {
            lock (Sessions)
            {
                return Task.FromResult(Sessions.Remove(sessionId));
            }
        }

        public Task<AcquisitionSession> CreateAcquisitionSession(AcquisitionSessionInfo info)
        {
            if (info.DeviceId != DeviceId)
            {
                throw new InvalidOperationException("Unknown device " + info.DeviceId);
            }

            var session = new Session { Info = new AcquisitionSession { SessionId = Guid.NewGuid().ToString("N"), DeviceId = info.DeviceId } };
            lock (Sessions)
            {
                Sessions[session.Info.SessionId] = session;
            }

            return Task.FromResult(session.Info);
        }

        public Task UpdateAcquisitionInfo(string sessionId, AcquisitionInfo info)
        {
            Find(sessionId).EnabledAt = info.Enable ? DateTime.Now : (DateTime?)null;
            return Task.FromResult(0);
        }

        public Task<AcquisitionStatus> GetAcquisitionStatus(string sessionId)
        {
            Session session = Find(sessionId);
            double elapsed = session.EnabledAt.HasValue ? (DateTime.Now - session.EnabledAt.Value).TotalSeconds : 0;
            return Task.FromResult(new AcquisitionStatus { IsEnabled = session.EnabledAt.HasValue, IsExposing = session.EnabledAt.HasValue && elapsed % 2 >= 0.5 && elapsed % 2 < 1.5 });
        }

        public Task<IEnumerable<ImageInfo>> GetAllImages(string sessionId)
        {
            Session session = Find(sessionId);
            int count = session.EnabledAt.HasValue ? (int)((DateTime.Now - session.EnabledAt.Value).TotalSeconds + 0.5) / 2 : 0;
            return Task.FromResult<IEnumerable<ImageInfo>>(Enumerable.Range(1, count).Select(i => new ImageInfo { ImageId = $"{sessionId}-{i}" }).ToArray());
        }

        public Task<Stream> GetImageMedia(string sessionId, string imageId)
        {
            Find(sessionId);
            return Task.FromResult<Stream>(new MemoryStream(CreateImage(imageId.GetHashCode())));
        }

        internal static Session Find(string sessionId)
        {
            lock (Sessions)
            {
                if (!Sessions.TryGetValue(sessionId ?? string.Empty, out Session session))
                {
                    throw new InvalidOperationException("Unknown session " + sessionId);
                }

                return session;
            }
        }

        /// <summary>A 600 x 800 grayscale PNG whose pattern depends on the seed.</summary>
        internal static byte[] CreateImage(int seed)
        {
            using (var bitmap = new Bitmap(600, 800, PixelFormat.Format24bppRgb))
            using (var stream = new MemoryStream())
            {
                int offset = Math.Abs(seed % 64);
                for (int y = 0; y < bitmap.Height; y++)
                {
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        int v = 32 + (x / 4 + y / 5 + offset) % 192;
                        bitmap.SetPixel(x, y, Color.FromArgb(v, v, v));
                    }
                }

                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }
}

namespace DSIO.Filters.Api.Sdk.Types.V1
{
    public class ModalitySession
    {
        public string SessionId { get; set; }
        public string ImageId { get; set; }
    }

    public class ImageResource
    {
        public string Id { get; set; }
    }

    public class SelectFilterParameters
    {
        public enum EnhancementModes { General, Endodontic, Periodontic, Restorative, Hygiene }

        public EnhancementModes EnhancementMode { get; set; }
    }

    public class SupremeFilterParameters
    {
        public enum TaskNames { General, Endodontic, Periodontic, Restorative, Hygiene }

        public TaskNames Task { get; set; }
        public int Sharpness { get; set; }
    }

    public class AEFilterParameters
    {
        public enum TaskNames { General, Endodontic, Periodontic, Restorative }

        public TaskNames Task { get; set; }
        public int Sharpness { get; set; }
    }
}

namespace DSIO.Filters.Api.Sdk.Client.V1
{
    public class ServiceProxy
    {
        private static readonly Dictionary<string, byte[]> Images = new Dictionary<string, byte[]>();
        private bool _authenticated;

        public void SetBasicAuthenticationHeader(string userName, string key) => _authenticated = !string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(key);

        public Task<bool> IsServiceAvailable() => Task.FromResult(_authenticated);

        /// <summary>Copies the modality image into the filters service.</summary>
        public async Task<ImageResource> CreateImage(ModalitySession modalitySession)
        {
            var media = new MemoryStream();
            await (await new Modality.Api.Sdk.Client.V1.ServiceProxy().GetImageMedia(modalitySession.SessionId, modalitySession.ImageId)).CopyToAsync(media);
            var resource = new ImageResource { Id = Guid.NewGuid().ToString("N") };
            lock (Images)
            {
                Images[resource.Id] = media.ToArray();
            }

            return resource;
        }

        public Task<Stream> SelectFilter(string id, SelectFilterParameters parameters) => Task.FromResult(Filter(id, 50));

        public Task<Stream> SupremeFilter(string id, SupremeFilterParameters parameters) => Task.FromResult(Filter(id, parameters.Sharpness));

        public Task<Stream> AeFilter(string id, AEFilterParameters parameters) => Task.FromResult(Filter(id, parameters.Sharpness));

        public Task<bool> DeleteImage(string id)
        {
            lock (Images)
            {
                return Task.FromResult(Images.Remove(id));
            }
        }

        /// <summary>Stretches the contrast around mid-grey by sharpness percent.</summary>
        private static Stream Filter(string id, int sharpness)
        {
            byte[] source;
            lock (Images)
            {
                if (!Images.TryGetValue(id, out source))
                {
                    throw new InvalidOperationException("Unknown image " + id);
                }
            }

            double gain = 1 + sharpness / 100.0;
            using (var bitmap = new Bitmap(new MemoryStream(source)))
            {
                for (int y = 0; y < bitmap.Height; y++)
                {
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        int v = Math.Max(0, Math.Min(255, (int)(128 + (bitmap.GetPixel(x, y).R - 128) * gain)));
                        bitmap.SetPixel(x, y, Color.FromArgb(v, v, v));
                    }
                }

                var result = new MemoryStream();
                bitmap.Save(result, ImageFormat.Png);
                result.Position = 0;
                return result;
            }
        }
    }
}
