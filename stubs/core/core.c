/*
 * Stand-in for the native SIP core (Core.dll), built by gcc into libCore.so beside the program.
 * No SIP is spoken: the calls, the registration and the event queue are kept here from what the
 * program asks, and the far end's side is read from the lines appended to the file named by
 * CORE_STUB_INBOX:  incoming <from> <address> | reject <callid> <error> | hangup <callid> |
 * command <callid> <from> <type>.  The configuration is a real INI file, and getcsv and
 * readhtmlfromurl do a real HTTP GET.
 */
#include <netdb.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

typedef struct _MSList {
	struct _MSList *next;
	struct _MSList *prev;
	void *data;
} MSList;

typedef struct events_log_data {
	int type;
	int callid;
	int replacedid;
	char *from;
	char *address;
	char *error;
	char *command;
} events_log_data;

enum { EV_REG_OK = 1, EV_REG_FAILED, EV_UNREGISTERED, EV_INCOMING, EV_OUTGOING, EV_CONNECTED,
	EV_ENDED, EV_FAILED, EV_REPLACED, EV_COMMAND };
enum { CALL_FREE, CALL_INCOMING, CALL_OUTGOING, CALL_CONNECTED, CALL_ENDED };

#define MAX_CALLS 64
#define MAX_USERS 16

struct call {
	int state;
	int held;
	int muted;
	char from[256];
	char address[256];
};

static char config_dir[1024] = ".";
static char config_file[1024] = "core.ini";
static char value_buffer[4][1024];
static int value_index;

static int core_exists;
static struct { int unused; } the_core;
static int registered;
static int registering;
static char account[256];
static char users[MAX_USERS][2][256];
static int user_count;
static struct call calls[MAX_CALLS + 1];
static int call_count;
static char redirect_to[256];
static int privacy;
static char inbox_path[1024];
static long inbox_offset;

static MSList *queued_first, *queued_last, *handed;

/* ---- configuration: one INI file, [section] then key=value lines ---- */

static void config_path(char *path, size_t size)
{
	if (config_file[0] == '/')
		snprintf(path, size, "%s", config_file);
	else
		snprintf(path, size, "%s/%s", config_dir, config_file);
}

static char *read_config(void)
{
	char path[2100];
	FILE *f;
	long size;
	char *text;

	config_path(path, sizeof path);
	f = fopen(path, "rb");
	if (f == NULL)
		return calloc(1, 1);
	fseek(f, 0, SEEK_END);
	size = ftell(f);
	fseek(f, 0, SEEK_SET);
	text = calloc(1, size + 1);
	if (fread(text, 1, size, f) != (size_t)size)
		text[0] = 0;
	fclose(f);
	return text;
}

/* Finds key in section: *start and *end bound its whole line; returns the section's end when the
   key is missing (and *start = *end = NULL), or NULL when the section is missing. */
static char *find_key(char *text, const char *section, const char *key, char **start, char **end)
{
	char header[300];
	char *line, *next, *section_end;
	size_t keylen = strlen(key);

	*start = *end = NULL;
	snprintf(header, sizeof header, "[%s]", section);
	for (line = text; *line; line = next) {
		next = strchr(line, '\n');
		next = next ? next + 1 : line + strlen(line);
		if (strncmp(line, header, strlen(header)) == 0)
			break;
	}
	if (*line == 0)
		return NULL;
	for (line = next, section_end = line; *line && *line != '['; line = next) {
		next = strchr(line, '\n');
		next = next ? next + 1 : line + strlen(line);
		if (strncmp(line, key, keylen) == 0 && line[keylen] == '=') {
			*start = line;
			*end = next;
		}
		section_end = next;
	}
	return section_end;
}

static const char *config_get(const char *section, const char *key)
{
	char *text = read_config();
	char *start, *end;
	char *value = value_buffer[value_index++ % 4];

	value[0] = 0;
	find_key(text, section, key, &start, &end);
	if (start != NULL) {
		start += strlen(key) + 1;
		snprintf(value, sizeof value_buffer[0], "%.*s", (int)strcspn(start, "\r\n"), start);
	}
	free(text);
	return value;
}

static int config_set(const char *section, const char *key, const char *value)
{
	char path[2100];
	char *text = read_config();
	char *start, *end;
	char *section_end = find_key(text, section, key, &start, &end);
	FILE *f;

	config_path(path, sizeof path);
	f = fopen(path, "wb");
	if (f == NULL) {
		free(text);
		return 0;
	}
	if (section_end == NULL) {
		fputs(text, f);
		if (text[0] && text[strlen(text) - 1] != '\n')
			fputc('\n', f);
		fprintf(f, "[%s]\n%s=%s\n", section, key, value);
	} else {
		if (start == NULL)
			start = end = section_end;
		fwrite(text, 1, start - text, f);
		if (start > text && start[-1] != '\n')
			fputc('\n', f);
		fprintf(f, "%s=%s\n", key, value);
		fputs(end, f);
	}
	fclose(f);
	free(text);
	return 1;
}

void core_set_config_dir(const char *dir)
{
	snprintf(config_dir, sizeof config_dir, "%s", dir);
}

void core_set_config_file(const char *file)
{
	snprintf(config_file, sizeof config_file, "%s", file);
}

int core_am_init(const char *path, int mode)
{
	return 0;
}

int core_am_quit(void)
{
	return 0;
}

const char *core_GetPrivateProfileString(const char *section, const char *key)
{
	return config_get(section, key);
}

unsigned char core_WritePrivateProfileString(const char *section, const char *key, const char *value)
{
	return (unsigned char)config_set(section, key, value ? value : "");
}

unsigned char core_set_swfurl(const char *url)
{
	return (unsigned char)config_set("general", "swfurl", url ? url : "");
}

const char *core_get_swfurl(void)
{
	return config_get("general", "swfurl");
}

unsigned char Login_info_new(const char *username, const char *password)
{
	if (username == NULL || password == NULL)
		return 0;
	return (unsigned char)(config_set("login", "username", username) && config_set("login", "password", password));
}

const char *Login_get_info(const char *key)
{
	return config_get("login", key);
}

/* ---- events ---- */

static char *copy(const char *text)
{
	return strdup(text ? text : "");
}

static void queue_event(int type, int callid, int replacedid, const char *from, const char *address,
	const char *error, const char *command)
{
	events_log_data *event = calloc(1, sizeof *event);
	MSList *item = calloc(1, sizeof *item);

	event->type = type;
	event->callid = callid;
	event->replacedid = replacedid;
	event->from = copy(from);
	event->address = copy(address);
	event->error = copy(error);
	event->command = copy(command);
	item->data = event;
	item->prev = queued_last;
	if (queued_last)
		queued_last->next = item;
	else
		queued_first = item;
	queued_last = item;
}

static void call_event(int type, int callid, const char *error)
{
	queue_event(type, callid, 0, calls[callid].from, calls[callid].address, error, "");
}

/* The events queued since the last call, oldest first; events_log_free frees them. */
MSList *events_log_get(void)
{
	MSList *list = queued_first;

	queued_first = queued_last = NULL;
	handed = list;
	return list;
}

void events_log_free(void)
{
	while (handed != NULL) {
		MSList *next = handed->next;
		events_log_data *event = handed->data;

		free(event->from);
		free(event->address);
		free(event->error);
		free(event->command);
		free(event);
		free(handed);
		handed = next;
	}
}

/* ---- the core and the registration ---- */

int core_new(int mode)
{
	core_exists = 1;
	return 0;
}

void *get_core(void)
{
	return core_exists ? &the_core : NULL;
}

int core_destroy(void)
{
	core_exists = 0;
	registered = 0;
	registering = 0;
	return 0;
}

int auth_info_new(const char *username, const char *userid, const char *password, const char *ha1, const char *realm)
{
	int i;

	if (!core_exists || username == NULL)
		return -1;
	for (i = 0; i < user_count && strcmp(users[i][0], username) != 0; i++)
		;
	if (i == MAX_USERS)
		return -1;
	if (i == user_count)
		user_count++;
	snprintf(users[i][0], sizeof users[i][0], "%s", username);
	snprintf(users[i][1], sizeof users[i][1], "%s", password ? password : "");
	return 0;
}

int proxy_config_write(const char *identity, int enable, const char *proxy, const char *route, int expires)
{
	if (!core_exists || identity == NULL)
		return -1;
	snprintf(account, sizeof account, "%s", identity);
	registering = 1;
	return 0;
}

int register_stop(void)
{
	if (!registered)
		return -1;
	registered = 0;
	queue_event(EV_UNREGISTERED, 0, 0, account, "", "", "");
	return 0;
}

/* ---- calls: numbered from 1; id 0 is the latest call ---- */

static int new_call(int state, const char *from, const char *address)
{
	if (call_count == MAX_CALLS)
		return -1;
	call_count++;
	calls[call_count].state = state;
	snprintf(calls[call_count].from, sizeof calls[0].from, "%s", from ? from : "");
	snprintf(calls[call_count].address, sizeof calls[0].address, "%s", address ? address : "");
	return call_count;
}

/* The id of a call that is still going, or -1. */
static int live_call(int callid)
{
	if (callid == 0)
		callid = call_count;
	if (callid < 1 || callid > call_count || calls[callid].state == CALL_ENDED)
		return -1;
	return callid;
}

static int end_call(int callid, int type, const char *error)
{
	if ((callid = live_call(callid)) < 0)
		return -1;
	calls[callid].state = CALL_ENDED;
	call_event(type, callid, error);
	return 0;
}

int core_invite(const char *from, const char *address)
{
	int callid;

	if (!core_exists || address == NULL || address[0] == 0)
		return -1;
	if ((callid = new_call(CALL_OUTGOING, from, address)) < 0)
		return -1;
	call_event(EV_OUTGOING, callid, "");
	return 0;
}

int core_accept_call(int callid)
{
	if ((callid = live_call(callid)) < 0 || calls[callid].state != CALL_INCOMING)
		return -1;
	calls[callid].state = CALL_CONNECTED;
	call_event(EV_CONNECTED, callid, "");
	return 0;
}

int core_terminate_call(int callid)
{
	return end_call(callid, EV_ENDED, "");
}

int core_terminate_ains_calls(void)
{
	int callid;

	for (callid = 1; callid <= call_count; callid++)
		if (calls[callid].state != CALL_ENDED)
			end_call(callid, EV_ENDED, "");
	return 0;
}

/* A call that is connected, or NULL. */
static struct call *connected_call(int callid)
{
	if ((callid = live_call(callid)) < 0 || calls[callid].state != CALL_CONNECTED)
		return NULL;
	return &calls[callid];
}

int core_hold(int callid)
{
	struct call *call = connected_call(callid);

	if (call == NULL)
		return -1;
	call->held = 1;
	return 0;
}

int core_off_hold(int callid)
{
	struct call *call = connected_call(callid);

	if (call == NULL)
		return -1;
	call->held = 0;
	return 0;
}

int core_MuteCall(int callid)
{
	struct call *call = connected_call(callid);

	if (call == NULL)
		return -1;
	call->muted = 1;
	return 0;
}

int core_UnmuteCall(int callid)
{
	struct call *call = connected_call(callid);

	if (call == NULL)
		return -1;
	call->muted = 0;
	return 0;
}

/* Transfers a call away: it ends, and a second call given by callidto replaces it. */
int core_refer(int callid, const char *from, int callidto, const char *to)
{
	if ((callid = live_call(callid)) < 0)
		return -1;
	if (callidto != 0 && (callidto = live_call(callidto)) < 0)
		return -1;
	end_call(callid, EV_ENDED, "");
	if (callidto > 0)
		queue_event(EV_REPLACED, callidto, callid, calls[callidto].from, calls[callidto].address, "", "");
	return 0;
}

int core_redirect(const char *to)
{
	if (to == NULL)
		return -1;
	snprintf(redirect_to, sizeof redirect_to, "%s", to);
	return 0;
}

int core_SendCommand(int callid, const char *to, const char *type)
{
	return live_call(callid) < 0 || type == NULL || type[0] == 0 ? -1 : 0;
}

int core_hidden_preview(int callidfrom, int callidto, int enable)
{
	return live_call(callidfrom) < 0 || live_call(callidto) < 0 ? -1 : 0;
}

int core_set_window_handle(int handle, int width, int height)
{
	return width > 0 && height > 0 ? 0 : -1;
}

int core_set_privacy(int enable)
{
	privacy = enable;
	return 0;
}

int core_play_sound(const char *path)
{
	return path != NULL && access(path, R_OK) == 0 ? 0 : -1;
}

/* ---- the far end: lines appended to CORE_STUB_INBOX ---- */

static void read_inbox(void)
{
	const char *path = getenv("CORE_STUB_INBOX");
	char line[1024], a[256], b[256], c[256];
	FILE *f;
	int callid;

	if (path == NULL || (f = fopen(path, "r")) == NULL)
		return;
	if (strcmp(path, inbox_path) != 0) {
		snprintf(inbox_path, sizeof inbox_path, "%s", path);
		inbox_offset = 0;
	}
	fseek(f, inbox_offset, SEEK_SET);
	while (fgets(line, sizeof line, f) != NULL && strchr(line, '\n') != NULL) {
		inbox_offset = ftell(f);
		if (sscanf(line, "incoming %255s %255s", a, b) == 2) {
			if ((callid = new_call(CALL_INCOMING, a, b)) > 0)
				call_event(EV_INCOMING, callid, "");
		} else if (sscanf(line, "reject %d %255s", &callid, a) == 2) {
			end_call(callid, EV_FAILED, a);
		} else if (sscanf(line, "hangup %d", &callid) == 1) {
			end_call(callid, EV_ENDED, "");
		} else if (sscanf(line, "command %d %255s %255s", &callid, a, c) == 3) {
			queue_event(EV_COMMAND, callid, 0, a, "", "", c);
		}
	}
	fclose(f);
}

/* One step of the core: the far end's lines (only a core that exists can be called), then the
   registration and the outgoing calls that were started before this step. */
void core_iterate(void)
{
	int callid, i;

	if (core_exists)
		read_inbox();
	if (registering) {
		registering = 0;
		for (i = 0; i < user_count && strcmp(users[i][0], account) != 0; i++)
			;
		registered = i < user_count && users[i][1][0] != 0;
		queue_event(registered ? EV_REG_OK : EV_REG_FAILED, 0, 0, account, "", registered ? "" : "401", "");
	}
	for (callid = 1; callid <= call_count; callid++) {
		if (calls[callid].state == CALL_OUTGOING) {
			calls[callid].state = CALL_CONNECTED;
			call_event(EV_CONNECTED, callid, "");
		}
	}
}

/* ---- HTTP: the body of a 200 answer, else NULL ---- */

static char *http_get(const char *host, unsigned short port, const char *path)
{
	struct addrinfo hints, *address;
	char service[8], *answer = NULL, *body;
	size_t size = 0;
	ssize_t n;
	int fd;

	if (host == NULL || path == NULL)
		return NULL;
	memset(&hints, 0, sizeof hints);
	hints.ai_socktype = SOCK_STREAM;
	snprintf(service, sizeof service, "%u", port);
	if (getaddrinfo(host, service, &hints, &address) != 0)
		return NULL;
	fd = socket(address->ai_family, address->ai_socktype, address->ai_protocol);
	if (fd < 0 || connect(fd, address->ai_addr, address->ai_addrlen) != 0) {
		if (fd >= 0)
			close(fd);
		freeaddrinfo(address);
		return NULL;
	}
	freeaddrinfo(address);
	dprintf(fd, "GET %s HTTP/1.0\r\nHost: %s:%u\r\nConnection: close\r\n\r\n", path, host, port);
	answer = malloc(4097);
	while ((n = read(fd, answer + size, 4096)) > 0) {
		size += n;
		answer = realloc(answer, size + 4097);
	}
	close(fd);
	answer[size] = 0;
	body = strstr(answer, "\r\n\r\n");
	if (strncmp(answer, "HTTP/", 5) != 0 || strncmp(strchr(answer, ' ') ? strchr(answer, ' ') : "", " 200", 4) != 0 || body == NULL) {
		free(answer);
		return NULL;
	}
	body = strdup(body + 4);
	free(answer);
	return body;
}

char *getcsv(const char *host, unsigned short port, const char *path)
{
	return http_get(host, port, path);
}

char *readhtmlfromurl(const char *host, unsigned short port, const char *path)
{
	return http_get(host, port, path);
}
