// sqlite_unity_plugin: zip extraction (minizip) and file MD5 (libcrypto) for GTLogoAndUpdater, ExtraObb and
// GTFileDownloader. Every C# bool is marshalled as a 4-byte int: the functions return int 0/1.
#include <cstdio>
#include <cstdlib>
#include <cstring>
#include <minizip/unzip.h>
#include <openssl/evp.h>

struct ZipArchive
{
	unzFile zip;
	FILE *out;
	char name[1024];
};

static char *s_buffer = NULL;
static int s_buffer_size = 0;

extern "C" {

int MallocUnZipBuffer(int size)
{
	free(s_buffer);
	s_buffer = (char *)malloc(size);
	s_buffer_size = s_buffer ? size : 0;
	return s_buffer != NULL;
}

void FreeUnZipBuffer()
{
	free(s_buffer);
	s_buffer = NULL;
	s_buffer_size = 0;
}

void *OpenZipArchive(const char *path)
{
	unzFile zip = unzOpen(path);
	if (zip == NULL) return NULL;
	ZipArchive *archive = (ZipArchive *)calloc(1, sizeof(ZipArchive));
	archive->zip = zip;
	return archive;
}

void *CloseZipArchive(ZipArchive *archive)
{
	if (archive == NULL) return NULL;
	if (archive->out) fclose(archive->out);
	unzClose(archive->zip);
	free(archive);
	return NULL;
}

int GotoFirstFileInZipArchive(ZipArchive *archive)
{
	return unzGoToFirstFile(archive->zip) == UNZ_OK;
}

int GotoNextFileInZipArchive(ZipArchive *archive)
{
	return unzGoToNextFile(archive->zip) == UNZ_OK;
}

int GotoFilePosInZipArchive(ZipArchive *archive, int fileNum, int filePos)
{
	unz_file_pos pos;
	pos.num_of_file = fileNum;
	pos.pos_in_zip_directory = filePos;
	return unzGoToFilePos(archive->zip, &pos) == UNZ_OK;
}

static int CurrentName(ZipArchive *archive, unz_file_info64 *info)
{
	return unzGetCurrentFileInfo64(archive->zip, info, archive->name, sizeof(archive->name), NULL, 0, NULL, 0) == UNZ_OK;
}

// The current entry's name, uncompressed size and position; false for a directory entry.
int GetCurrentFileInfoInZipArchive(ZipArchive *archive, const char **path, unsigned long long *size,
	unsigned long long *fileNum, unsigned long long *filePos)
{
	unz_file_info64 info;
	unz_file_pos pos;
	if (!CurrentName(archive, &info) || unzGetFilePos(archive->zip, &pos) != UNZ_OK) return 0;
	size_t len = strlen(archive->name);
	if (len == 0 || archive->name[len - 1] == '/') return 0;
	*path = archive->name;
	*size = info.uncompressed_size;
	*fileNum = pos.num_of_file;
	*filePos = pos.pos_in_zip_directory;
	return 1;
}

int IsCurrentFileNameStartWith(ZipArchive *archive, const char *prefix)
{
	unz_file_info64 info;
	return CurrentName(archive, &info) && strncmp(archive->name, prefix, strlen(prefix)) == 0;
}

int BeginUnCompress(ZipArchive *archive, const char *path)
{
	if (s_buffer == NULL || unzOpenCurrentFile(archive->zip) != UNZ_OK) return 0;
	archive->out = fopen(path, "wb");
	if (archive->out == NULL)
	{
		unzCloseCurrentFile(archive->zip);
		return 0;
	}
	return 1;
}

// Bytes written; 0 at the end of the entry or on a read error; -1 when writing fails (a full disk).
int UnCompress(ZipArchive *archive)
{
	int read = unzReadCurrentFile(archive->zip, s_buffer, s_buffer_size);
	if (read <= 0) return 0;
	if (fwrite(s_buffer, 1, read, archive->out) != (size_t)read || fflush(archive->out) != 0) return -1;
	return read;
}

int EndUnCompress(ZipArchive *archive)
{
	int ok = archive->out != NULL;
	if (archive->out && fclose(archive->out) != 0) ok = 0;
	archive->out = NULL;
	return unzCloseCurrentFile(archive->zip) == UNZ_OK && ok;
}

// Lowercase hex MD5 of a file, malloc'ed (the caller frees it); NULL when it cannot be read.
char *MD5_file(const char *path)
{
	FILE *f = fopen(path, "rb");
	if (f == NULL) return NULL;
	EVP_MD_CTX *ctx = EVP_MD_CTX_new();
	EVP_DigestInit_ex(ctx, EVP_md5(), NULL);
	unsigned char chunk[8192];
	size_t n;
	while ((n = fread(chunk, 1, sizeof(chunk), f)) > 0) EVP_DigestUpdate(ctx, chunk, n);
	fclose(f);
	unsigned char digest[EVP_MAX_MD_SIZE];
	unsigned int len = 0;
	EVP_DigestFinal_ex(ctx, digest, &len);
	EVP_MD_CTX_free(ctx);
	char *hex = (char *)malloc(len * 2 + 1);
	for (unsigned int i = 0; i < len; i++) sprintf(hex + i * 2, "%02x", digest[i]);
	hex[len * 2] = '\0';
	return hex;
}

}
