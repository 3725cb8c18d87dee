/*
 * Stand-in, not the real thing: the card's driver (ACTS5100_32.DLL) and the Windows calls that
 * src/Program.cs makes (kernel32 WaitForSingleObject, msvcrt _kbhit and _getch), for machines
 * that have neither. It simulates a card read from the text file that ACTS5100_CARD names (format
 * in README.md) and holds only the functions that the program calls.
 */
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>

#define ACTS5100_DIO_MAX_PORTS 16
#define ACTS5100_DIO_DIR_OUT 1
#define INT_SLOTS 32
#define WAIT_OBJECT_0 0
#define WAIT_TIMEOUT 258

typedef int BOOL;

typedef struct
{
	uint32_t nDeviceType, nFilterBaseRat, nDIOPortCount, bSupportInt, nReserved0, nReserved1;
	uint32_t nDIOPortLines[ACTS5100_DIO_MAX_PORTS];
	uint32_t nDIOPortDir[ACTS5100_DIO_MAX_PORTS];
	uint32_t nReserved2, nReserved3, nReserved4, nReserved5;
} ACTS5100_MAIN_INFO;

typedef struct
{
	int32_t lIntEnable[INT_SLOTS], lPort[INT_SLOTS], lLine[INT_SLOTS], lINTDrection[INT_SLOTS];
	uint32_t lINTTarCount[INT_SLOTS];
} ACTS5100_PARA_INT;

#pragma pack(push, 1)
typedef struct
{
	int16_t INTTime[8];
	uint32_t INTSrc, INTDIVal;
	uint32_t INTCount[INT_SLOTS];
} ACTS5100_INT_STATE;
#pragma pack(pop)

/* An auto-reset event. */
typedef struct
{
	pthread_mutex_t lock;
	pthread_cond_t cond;
	int set;
} Event;

/* One value of a `di` line: what the port's lines become. */
typedef struct
{
	uint32_t port, value;
} DIStep;

/* The one simulated card; everything that the playback thread touches is guarded by lock. */
static struct
{
	int open;
	ACTS5100_MAIN_INFO info;
	DIStep *steps;
	size_t stepCount;
	pthread_mutex_t lock;
	pthread_t player;
	int playing, stop, autoClear;
	ACTS5100_PARA_INT para;
	Event *event;
	uint32_t portValue[ACTS5100_DIO_MAX_PORTS], counts[INT_SLOTS];
	ACTS5100_INT_STATE *states;
	size_t stateCount;
} card = { .lock = PTHREAD_MUTEX_INITIALIZER };

static void SetEvent(Event *event)
{
	pthread_mutex_lock(&event->lock);
	event->set = 1;
	pthread_cond_signal(&event->cond);
	pthread_mutex_unlock(&event->lock);
}

void *ACTS5100_CreateSystemEvent(void)
{
	Event *event = calloc(1, sizeof *event);
	pthread_mutex_init(&event->lock, NULL);
	pthread_cond_init(&event->cond, NULL);
	return event;
}

BOOL ACTS5100_ReleaseSystemEvent(Event *event)
{
	pthread_mutex_destroy(&event->lock);
	pthread_cond_destroy(&event->cond);
	free(event);
	return 1;
}

uint32_t WaitForSingleObject(Event *event, uint32_t dwMilliseconds)
{
	struct timespec deadline;
	int set;
	clock_gettime(CLOCK_REALTIME, &deadline);
	deadline.tv_sec += dwMilliseconds / 1000;
	deadline.tv_nsec += (long)(dwMilliseconds % 1000) * 1000000;
	if (deadline.tv_nsec >= 1000000000)
	{
		deadline.tv_sec++;
		deadline.tv_nsec -= 1000000000;
	}
	pthread_mutex_lock(&event->lock);
	while (!event->set && pthread_cond_timedwait(&event->cond, &event->lock, &deadline) == 0)
		;
	set = event->set;
	event->set = 0;
	pthread_mutex_unlock(&event->lock);
	return set ? WAIT_OBJECT_0 : WAIT_TIMEOUT;
}

static int IsCard(void *hDevice)
{
	return card.open && hDevice == &card;
}

/* Reads the card file: `type HEX`, `port DIR LINES`, `di PORT V1 V2 ...` (hex), `#` comments. */
static int LoadCard(void)
{
	const char *path = getenv("ACTS5100_CARD");
	FILE *file = path ? fopen(path, "r") : NULL;
	ACTS5100_MAIN_INFO *info = &card.info;
	char *line = NULL, *p, *end;
	size_t size = 0;
	uint32_t port, *count = &info->nDIOPortCount;
	int n;
	if (!file)
		return 0;
	memset(info, 0, sizeof *info);
	info->bSupportInt = 1;
	card.stepCount = 0;
	while (getline(&line, &size, file) != -1)
	{
		if ((p = strchr(line, '#')))
			*p = 0;
		if (sscanf(line, " type %x", &info->nDeviceType) == 1)
			continue;
		if (*count < ACTS5100_DIO_MAX_PORTS
			&& sscanf(line, " port %u %u", &info->nDIOPortDir[*count], &info->nDIOPortLines[*count]) == 2)
			(*count)++;
		else if (sscanf(line, " di %u%n", &port, &n) == 1)
			for (p = line + n;; p = end)
			{
				uint32_t value = strtoul(p, &end, 16);
				if (end == p)
					break;
				card.steps = realloc(card.steps, (card.stepCount + 1) * sizeof *card.steps);
				card.steps[card.stepCount++] = (DIStep){ port, value };
			}
	}
	free(line);
	fclose(file);
	return 1;
}

void *ACTS5100_DEV_Create(uint32_t nIndex, BOOL nIndexType)
{
	(void)nIndexType;
	if (nIndex != 0 || !LoadCard())
		return (void *)-1;
	card.open = 1;
	card.autoClear = 0;
	return &card;
}

BOOL ACTS5100_DEV_GetMainInfo(void *hDevice, ACTS5100_MAIN_INFO *pMainInfo)
{
	if (!IsCard(hDevice))
		return 0;
	*pMainInfo = card.info;
	return 1;
}

/* The port takes a new value: counts each slot's edges and stores a state when any slot fires. */
static void Step(uint32_t port, uint32_t value)
{
	ACTS5100_PARA_INT *para = &card.para;
	ACTS5100_INT_STATE *state;
	uint32_t old = card.portValue[port], src = 0;
	struct timespec now;
	struct tm local;
	int s;
	card.portValue[port] = value;
	for (s = 0; s < INT_SLOTS; s++)
	{
		if (!para->lIntEnable[s] || (uint32_t)para->lPort[s] != port)
			continue;
		uint32_t was = old >> para->lLine[s] & 1, is = value >> para->lLine[s] & 1;
		/* lINTDrection: 0 counts falling edges, 1 rising ones */
		if (was == is || is != (uint32_t)(para->lINTDrection[s] != 0))
			continue;
		card.counts[s]++;
		if (para->lINTTarCount[s] && card.counts[s] % para->lINTTarCount[s] == 0)
			src |= 1u << s;
	}
	if (!src)
		return;
	card.states = realloc(card.states, (card.stateCount + 1) * sizeof *card.states);
	state = &card.states[card.stateCount++];
	clock_gettime(CLOCK_REALTIME, &now);
	localtime_r(&now.tv_sec, &local);
	/* INTTime is a SYSTEMTIME: year, month, day of week, day, hour, minute, second, ms */
	state->INTTime[0] = local.tm_year + 1900;
	state->INTTime[1] = local.tm_mon + 1;
	state->INTTime[2] = local.tm_wday;
	state->INTTime[3] = local.tm_mday;
	state->INTTime[4] = local.tm_hour;
	state->INTTime[5] = local.tm_min;
	state->INTTime[6] = local.tm_sec;
	state->INTTime[7] = now.tv_nsec / 1000000;
	state->INTSrc = src;
	state->INTDIVal = value;
	memcpy(state->INTCount, card.counts, sizeof card.counts);
	for (s = 0; s < INT_SLOTS; s++)
		if (card.autoClear && src >> s & 1)
			card.counts[s] = 0;
	SetEvent(card.event);
}

/* Plays the card file's DI values in one burst, a millisecond after interrupts are armed, unless
 * playback stops first. */
static void *Play(void *unused)
{
	const struct timespec millisecond = { 0, 1000000 };
	size_t i;
	(void)unused;
	nanosleep(&millisecond, NULL);
	pthread_mutex_lock(&card.lock);
	for (i = 0; i < card.stepCount && !card.stop; i++)
		if (card.steps[i].port < card.info.nDIOPortCount)
			Step(card.steps[i].port, card.steps[i].value);
	pthread_mutex_unlock(&card.lock);
	return NULL;
}

static void StopPlayback(void)
{
	if (!card.playing)
		return;
	pthread_mutex_lock(&card.lock);
	card.stop = 1;
	pthread_mutex_unlock(&card.lock);
	pthread_join(card.player, NULL);
	card.playing = 0;
}

BOOL ACTS5100_INT_Init(void *hDevice, Event *hEventInt, const ACTS5100_PARA_INT *pINTPara)
{
	int s;
	if (!IsCard(hDevice))
		return 0;
	for (s = 0; s < INT_SLOTS; s++)
	{
		uint32_t port = pINTPara->lPort[s];
		if (pINTPara->lIntEnable[s] && (port >= card.info.nDIOPortCount
			|| card.info.nDIOPortDir[port] == ACTS5100_DIO_DIR_OUT
			|| (uint32_t)pINTPara->lLine[s] >= card.info.nDIOPortLines[port]))
			return 0;
	}
	StopPlayback();
	card.para = *pINTPara;
	card.event = hEventInt;
	memset(card.portValue, 0, sizeof card.portValue);
	memset(card.counts, 0, sizeof card.counts);
	card.stateCount = 0;
	card.stop = 0;
	card.playing = pthread_create(&card.player, NULL, Play, NULL) == 0;
	return card.playing;
}

BOOL ACTS5100_INT_AutoClearCount(void *hDevice, BOOL bAutoClr)
{
	if (!IsCard(hDevice))
		return 0;
	pthread_mutex_lock(&card.lock);
	card.autoClear = bAutoClr;
	pthread_mutex_unlock(&card.lock);
	return 1;
}

uint32_t ACTS5100_INT_GetStateCount(void *hDevice)
{
	uint32_t count;
	if (!IsCard(hDevice))
		return 0;
	pthread_mutex_lock(&card.lock);
	count = card.stateCount;
	pthread_mutex_unlock(&card.lock);
	return count;
}

/* Moves up to lReadCount waiting states out, oldest first. */
int32_t ACTS5100_INT_ReadState(void *hDevice, ACTS5100_INT_STATE *pINTState, uint32_t lReadCount)
{
	size_t n;
	if (!IsCard(hDevice))
		return 0;
	pthread_mutex_lock(&card.lock);
	n = lReadCount < card.stateCount ? lReadCount : card.stateCount;
	memcpy(pINTState, card.states, n * sizeof *card.states);
	card.stateCount -= n;
	memmove(card.states, card.states + n, card.stateCount * sizeof *card.states);
	pthread_mutex_unlock(&card.lock);
	return n;
}

BOOL ACTS5100_INT_Release(void *hDevice)
{
	if (!IsCard(hDevice))
		return 0;
	StopPlayback();
	return 1;
}

BOOL ACTS5100_DEV_Release(void *hDevice)
{
	if (!IsCard(hDevice))
		return 0;
	StopPlayback();
	card.open = 0;
	return 1;
}

/* Switches a terminal to non-canonical mode without echo; returns whether stdin is one. */
static int RawInput(struct termios *saved)
{
	struct termios raw;
	if (tcgetattr(STDIN_FILENO, saved) != 0)
		return 0;
	raw = *saved;
	raw.c_lflag &= ~(ICANON | ECHO);
	raw.c_cc[VMIN] = 1;
	raw.c_cc[VTIME] = 0;
	tcsetattr(STDIN_FILENO, TCSANOW, &raw);
	return 1;
}

/* Nonzero while a key waits, without taking it; the end of a pipe or file counts as a key. */
int _kbhit(void)
{
	struct termios saved;
	struct pollfd input = { STDIN_FILENO, POLLIN, 0 };
	int tty = RawInput(&saved), ready = poll(&input, 1, 0) > 0;
	if (tty)
		tcsetattr(STDIN_FILENO, TCSANOW, &saved);
	return ready;
}

/* Takes one key without echo; -1 at the end of input. */
int _getch(void)
{
	struct termios saved;
	unsigned char key;
	int tty = RawInput(&saved), n = read(STDIN_FILENO, &key, 1);
	if (tty)
		tcsetattr(STDIN_FILENO, TCSANOW, &saved);
	return n == 1 ? key : -1;
}
