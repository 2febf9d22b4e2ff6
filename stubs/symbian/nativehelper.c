/*
 * Stand-in for nativehelper.dll, the runtime's native helper over the phone's audio player.
 * There is no audio device here: the stand-in reads the head of a PCM WAV file to know that
 * it is loaded and how long it plays, and keeps the device's volume and play state.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "symbian.h"

#define MAX_VOLUME 100

typedef struct {
	int loaded, error, duration, volume, playing;
} CPlayer;

static uint32_t little_endian(const uint8_t *bytes, int size)
{
	uint32_t value = 0;
	while (size--) value = value << 8 | bytes[size];
	return value;
}

/* Reads a RIFF/WAVE head: the PCM format chunk, then the size of the data chunk. */
static int read_wav(FILE *file, int *duration)
{
	uint8_t head[12], chunk[8], format[16];
	uint32_t byteRate = 0;
	if (fread(head, 1, sizeof head, file) != sizeof head || memcmp(head, "RIFF", 4) || memcmp(head + 8, "WAVE", 4))
		return KErrNotSupported;
	while (fread(chunk, 1, sizeof chunk, file) == sizeof chunk) {
		uint32_t size = little_endian(chunk + 4, 4);
		if (!memcmp(chunk, "fmt ", 4)) {
			if (size < sizeof format || fread(format, 1, sizeof format, file) != sizeof format ||
			    little_endian(format, 2) != 1)
				return KErrNotSupported;
			byteRate = little_endian(format + 8, 4);
			size -= sizeof format;
		} else if (!memcmp(chunk, "data", 4)) {
			if (!byteRate) return KErrNotSupported;
			*duration = (int)((uint64_t)size * 1000 / byteRate);
			return KErrNone;
		}
		if (fseek(file, (long)(size + (size & 1)), SEEK_CUR)) break;
	}
	return KErrNotSupported;
}

CPlayer *player_newl(TDesC16 *fileName)
{
	char path[4096];
	CPlayer *self = calloc(1, sizeof *self);
	FILE *file;
	if (des16_to_utf8(fileName, path, sizeof path) < 0 || !(file = fopen(path, "rb"))) {
		self->error = KErrNotFound;
		return self;
	}
	self->error = read_wav(file, &self->duration);
	self->loaded = self->error == KErrNone;
	fclose(file);
	return self;
}

int player_max_volume(CPlayer *self) { (void)self; return MAX_VOLUME; }
int player_duration(CPlayer *self) { return self->duration; }

void player_play(CPlayer *self)
{
	if (self->loaded) self->playing = 1;
	else self->error = KErrNotReady;
}

void player_stop(CPlayer *self) { self->playing = 0; }
int player_error(CPlayer *self) { return self->error; }
int player_is_loaded(CPlayer *self) { return self->loaded; }
int player_volume(CPlayer *self) { return self->volume; }
void player_set_volume(CPlayer *self, int volume) { self->volume = volume; }

EXPORT("#114", player_newl);
EXPORT("#336", player_max_volume);
EXPORT("#335", player_duration);
EXPORT("#115", player_play);
EXPORT("#116", player_stop);
EXPORT("#117", player_error);
EXPORT("#118", player_is_loaded);
EXPORT("#119", player_volume);
EXPORT("#120", player_set_volume);
