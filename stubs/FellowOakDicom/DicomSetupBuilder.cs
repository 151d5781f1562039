// Stand-in for fo-dicom's setup (fo-dicom is not served): DicomSetupBuilder and the service
// registrations the Acquisition Agent makes, on Microsoft.Extensions.DependencyInjection.
using System;
using FellowOakDicom.Imaging;
using Microsoft.Extensions.DependencyInjection;

namespace FellowOakDicom
{
    public class DicomSetupBuilder
    {
        private readonly IServiceCollection _services = new ServiceCollection();

        /// <summary>The services of the last Build; DicomImage takes its image manager from here.</summary>
        internal static IServiceProvider ServiceProvider { get; private set; }

        public DicomSetupBuilder RegisterServices(Action<IServiceCollection> registerServices)
        {
            registerServices(_services);
            return this;
        }

        public void Build()
        {
            ServiceProvider = _services.BuildServiceProvider();
        }
    }

    public static class DicomServiceCollectionExtensions
    {
        /// <summary>The default image manager; an AddImageManager call after it takes its place.</summary>
        public static IServiceCollection AddFellowOakDicom(this IServiceCollection services) =>
            services.AddImageManager<RawImageManager>();

        public static IServiceCollection AddTranscoderManager<TTranscoderManager>(this IServiceCollection services)
            where TTranscoderManager : class, ITranscoderManager =>
            services.AddSingleton<ITranscoderManager, TTranscoderManager>();

        public static IServiceCollection AddImageManager<TImageManager>(this IServiceCollection services)
            where TImageManager : class, IImageManager =>
            services.AddSingleton<IImageManager, TImageManager>();
    }

    /// <summary>Decodes compressed pixel data; this stand-in's NativeTranscoderManager knows no codec.</summary>
    public interface ITranscoderManager
    {
    }
}

namespace FellowOakDicom.Imaging.NativeCodec
{
    /// <summary>
    /// Stand-in for fo-dicom's native codecs (JPEG, JPEG 2000, RLE), which are not rebuilt: only
    /// uncompressed pixel data is rendered, and compressed data is refused with an error.
    /// </summary>
    public class NativeTranscoderManager : ITranscoderManager
    {
    }
}
