/*
 * STAND-IN: not the maker's transcoder library, which cannot be had here. It exports the entry points
 * that NativeTranscoder.designer.cs imports, under their names, and converts by running ffmpeg:
 * audio to AAC in .m4a, or, after Start, video to H.264/AAC in .m4v. Finish converts into a temporary
 * file; TryReadResult then hands it back as status 1 (seek to offset 0 from the beginning), status 0
 * chunks (each confirmed by ConfirmChunk) and status 2 (end). When the conversion fails or is aborted,
 * TryReadResult returns false.
 */
#include <signal.h>
#include <spawn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/types.h>
#include <sys/wait.h>
#include <unistd.h>

#define CHUNK_SIZE (64 * 1024)

extern char **environ;

typedef struct {
    char *input;
    int video;
    FILE *result;
    int step;                 /* 0 seek, 1 chunks, 2 end, 3 nothing more */
    int pending;              /* an item has been handed out and not confirmed */
    int status;
    long long length;
    volatile int aborted;
    volatile pid_t pid;
    const char *text;
    unsigned char chunk[CHUNK_SIZE];
} session;

/* CreateSession: the input file name as zero-terminated UTF-8 and its length in bytes */
void *SdP9BuF9dxVNvk8mSuJ5(const char *name, int length)
{
    session *s = calloc(1, sizeof(session));
    s->input = strndup(name, length);
    s->text = "idle";
    return s;
}

/* Prepare: hand the result out from its start */
void e3flJsbfdf065hITVVQD(session *s)
{
    s->step = 0;
    s->pending = 0;
    if (s->result)
        fseek(s->result, 0, SEEK_SET);
}

/* ReleaseSession */
void sG3BXBptr9J24U2inq1m(session *s)
{
    if (s->result)
        fclose(s->result);
    free(s->input);
    free(s);
}

/* Abort: stops a running conversion; nothing more is handed out */
void SP07G9jzIHPldPQM7jag(session *s)
{
    s->aborted = 1;
    if (s->pid > 0)
        kill(s->pid, SIGTERM);
}

/* SetEnabled: the stand-in has nothing to switch */
void R0UPtz4u5hZpbNOUMB4O(session *s, int enabled)
{
}

/* GetStatusText: one short word */
void AogsRXAbX1rZwfSJjvvE(session *s, char *text)
{
    strcpy(text, s->text);
}

/* Finish: converts the input with ffmpeg into a temporary file */
void lTNt22SLozr4chO3p831(session *s)
{
    const char *dir = getenv("TMPDIR");
    char path[4096];
    snprintf(path, sizeof path, "%s/transcoderXXXXXX%s", dir ? dir : "/tmp", s->video ? ".m4v" : ".m4a");
    int fd = mkstemps(path, 4);
    if (fd < 0) {
        s->text = "failed";
        return;
    }
    close(fd);
    char *audio[] = { "ffmpeg", "-nostdin", "-v", "error", "-y", "-i", s->input,
                      "-vn", "-c:a", "aac", path, NULL };
    char *video[] = { "ffmpeg", "-nostdin", "-v", "error", "-y", "-i", s->input,
                      "-vf", "scale=trunc(iw/2)*2:trunc(ih/2)*2", /* libx264 with yuv420p takes even sizes only */
                      "-c:v", "libx264", "-pix_fmt", "yuv420p", "-c:a", "aac", path, NULL };
    pid_t pid;
    int wstatus = 0;
    s->text = "converting";
    if (!s->aborted && posix_spawnp(&pid, "ffmpeg", NULL, NULL, s->video ? video : audio, environ) == 0) {
        s->pid = pid;
        waitpid(pid, &wstatus, 0);
        s->pid = 0;
        if (!s->aborted && WIFEXITED(wstatus) && WEXITSTATUS(wstatus) == 0)
            s->result = fopen(path, "rb");
    }
    unlink(path);
    s->text = s->result ? "done" : (s->aborted ? "aborted" : "failed");
}

/* ConfigureStream: the stand-in keeps ffmpeg's choice of streams and the picture size */
void EawylNBTvV19ce4kNieM(session *s, void *stream, float factor)
{
}

/* Start: the input is a video */
void BVwUNmLgQpkFICkIldG5(session *s)
{
    s->video = 1;
}

/* TryReadResult: the item handed out until ConfirmChunk; false when there is nothing (more) */
int PzBGETSe8YSzSYYNeyTe(session *s, int *status, unsigned char **buffer, long long *length)
{
    if (s->aborted || !s->result || s->step == 3)
        return 0;
    if (!s->pending) {
        s->length = 0;
        if (s->step == 0) {
            s->status = 1;
            s->step = 1;
        } else if ((s->length = fread(s->chunk, 1, CHUNK_SIZE, s->result)) > 0) {
            s->status = 0;
        } else {
            s->status = 2;
            s->step = 3;
        }
        s->pending = 1;
    }
    *status = s->status;
    *buffer = s->chunk;
    *length = s->length;
    return 1;
}

/* ConfirmChunk: the item handed out has been taken */
void mxtN1i1X90FhfRNnGPjN(session *s)
{
    s->pending = 0;
}
