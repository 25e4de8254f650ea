// Replacement for extract-xiso in this project: the real extractor is not in any registry here.
// It does only what ExtractionService asks, `extract-xiso -x -d <outputDir> <image>`: it reads the
// Xbox disc file system (XDVDFS) of the image and writes every file into outputDir.
using System.Buffers.Binary;
using System.Text;

const int SectorSize = 2048;
const int VolumeDescriptorSector = 32;
const byte DirectoryAttribute = 0x10;
var magic = Encoding.ASCII.GetBytes("MICROSOFT*XBOX*MEDIA");
// Where the game partition starts: a plain image, the Xbox 360 dumps, an original Xbox dump.
long[] partitionOffsets = [0, 0xFD90000, 0x2080000, 0x18300000];

if (args.Length != 4 || args[0] != "-x" || args[1] != "-d")
{
    Console.Error.WriteLine("uso: extract-xiso -x -d <carpeta destino> <imagen>");
    return 2;
}

var outputDir = args[2];
var imagePath = args[3];
try
{
    using var image = File.OpenRead(imagePath);
    var partition = FindPartition(image);
    if (partition is null)
    {
        Console.Error.WriteLine("No hay un sistema de archivos de disco Xbox (XDVDFS) en " + imagePath);
        return 1;
    }

    var descriptor = Read(image, partition.Value + VolumeDescriptorSector * SectorSize + magic.Length, 8);
    ExtractDirectory(image, partition.Value,
        BinaryPrimitives.ReadUInt32LittleEndian(descriptor), BinaryPrimitives.ReadUInt32LittleEndian(descriptor.AsSpan(4)),
        outputDir);
    return 0;
}
catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
{
    Console.Error.WriteLine("No se pudo leer la imagen " + imagePath + ": " + ex.Message);
    return 1;
}

long? FindPartition(FileStream image)
{
    foreach (var offset in partitionOffsets)
    {
        var at = offset + VolumeDescriptorSector * SectorSize;
        if (image.Length >= at + magic.Length + 8 && Read(image, at, magic.Length).AsSpan().SequenceEqual(magic))
            return offset;
    }

    return null;
}

// A directory table is a binary tree of entries; offsets count in 4-byte units from its start.
void ExtractDirectory(FileStream image, long partition, uint sector, uint size, string target)
{
    Directory.CreateDirectory(target);
    if (size == 0)
        return;
    var table = Read(image, partition + (long)sector * SectorSize, (int)size);
    var pending = new Stack<int>();
    pending.Push(0);
    while (pending.Count > 0)
    {
        var entry = table.AsSpan(pending.Pop());
        var left = BinaryPrimitives.ReadUInt16LittleEndian(entry);
        var right = BinaryPrimitives.ReadUInt16LittleEndian(entry[2..]);
        var start = BinaryPrimitives.ReadUInt32LittleEndian(entry[4..]);
        var length = BinaryPrimitives.ReadUInt32LittleEndian(entry[8..]);
        var attributes = entry[12];
        var name = Encoding.Latin1.GetString(entry.Slice(14, entry[13]));
        if (left != 0)
            pending.Push(left * 4);
        if (right != 0)
            pending.Push(right * 4);

        var path = Path.Combine(target, name);
        if ((attributes & DirectoryAttribute) != 0)
        {
            ExtractDirectory(image, partition, start, length, path);
            continue;
        }

        CopyFile(image, partition + (long)start * SectorSize, length, path);
        Console.WriteLine(Path.GetRelativePath(outputDir, path));
    }
}

void CopyFile(FileStream image, long offset, long length, string path)
{
    image.Position = offset;
    using var output = File.Create(path);
    var buffer = new byte[1024 * 1024];
    while (length > 0)
    {
        var read = image.Read(buffer, 0, (int)Math.Min(buffer.Length, length));
        if (read == 0)
            throw new EndOfStreamException("la imagen termina antes que " + path);
        output.Write(buffer, 0, read);
        length -= read;
    }
}

byte[] Read(FileStream image, long offset, int count)
{
    var bytes = new byte[count];
    image.Position = offset;
    image.ReadExactly(bytes);
    return bytes;
}
