/*
 * lightbuzz_k4a: the library's native JPEG codec on libjpeg, called through NativeMethods.
 */
#include <stdio.h>
#include <stdlib.h>
#include <jpeglib.h>

/* Each thread's last compressed image; the library owns it until that thread compresses again. */
static __thread unsigned char *compressed = NULL;

/* Compresses packed RGB to a JPEG; *destination and *size receive the library's buffer. */
void lightbuzz_jpeg_compress(unsigned char *source, unsigned char **destination, unsigned long long *size, int width, int height, int quality)
{
    struct jpeg_compress_struct cinfo;
    struct jpeg_error_mgr jerr;
    unsigned long length = 0;

    free(compressed);
    compressed = NULL;

    cinfo.err = jpeg_std_error(&jerr);
    jpeg_create_compress(&cinfo);
    jpeg_mem_dest(&cinfo, &compressed, &length);

    cinfo.image_width = width;
    cinfo.image_height = height;
    cinfo.input_components = 3;
    cinfo.in_color_space = JCS_RGB;
    jpeg_set_defaults(&cinfo);
    jpeg_set_quality(&cinfo, quality, TRUE);

    jpeg_start_compress(&cinfo, TRUE);
    while (cinfo.next_scanline < cinfo.image_height)
    {
        JSAMPROW row = source + (size_t)cinfo.next_scanline * width * 3;
        jpeg_write_scanlines(&cinfo, &row, 1);
    }
    jpeg_finish_compress(&cinfo);
    jpeg_destroy_compress(&cinfo);

    *destination = compressed;
    *size = length;
}

/* Decompresses a JPEG to packed RGB; destination holds width * height * 3 bytes of the image. */
void lightbuzz_jpeg_decompress(unsigned char *source, unsigned char *destination, unsigned long long jpegSize)
{
    struct jpeg_decompress_struct cinfo;
    struct jpeg_error_mgr jerr;

    cinfo.err = jpeg_std_error(&jerr);
    jpeg_create_decompress(&cinfo);
    jpeg_mem_src(&cinfo, source, (unsigned long)jpegSize);
    jpeg_read_header(&cinfo, TRUE);
    cinfo.out_color_space = JCS_RGB;

    jpeg_start_decompress(&cinfo);
    while (cinfo.output_scanline < cinfo.output_height)
    {
        JSAMPROW row = destination + (size_t)cinfo.output_scanline * cinfo.output_width * 3;
        jpeg_read_scanlines(&cinfo, &row, 1);
    }
    jpeg_finish_decompress(&cinfo);
    jpeg_destroy_decompress(&cinfo);
}
