/* MessageProtocol: the product's native message protocol for plug-in RPC (see MessageProtocol.c).
 * The entry points that Caltavex.MessageProtocol imports, plus SendToServer/ReceiveFromServer for native
 * clients (hooks), which talk to a server such as the agent's PluginManager. */
#ifndef MESSAGE_PROTOCOL_H
#define MESSAGE_PROTOCOL_H

#include <stdint.h>

#if defined(__i386__)
#define MP_API __attribute__((visibility("default"), stdcall))
#define MP_CALL __attribute__((stdcall))
#else
#define MP_API __attribute__((visibility("default")))
#define MP_CALL
#endif

typedef int MP_BOOL;         /* Win32 BOOL: on FALSE, errno holds the error code */
typedef uint16_t mp_char;    /* UTF-16 code unit, as 015 marshals strings */
typedef struct mp_message mp_message;
typedef struct mp_server mp_server;
typedef struct mp_conn mp_conn;      /* a connected client, as its server sees it */
typedef struct mp_client mp_client;
typedef void (MP_CALL *mp_on_connect)(mp_conn *client);
typedef void (MP_CALL *mp_on_message)(mp_conn *client, mp_message *message);

/* Message types (015 MessageType) and server names (015 ProtocolConstants). */
enum { MP_REQUEST = 0, MP_RESPONSE = 1, MP_ERROR = 2, MP_TEST = 3 };
#define MP_SDP_PLUGIN_SERVICE u"SDPPluginService"
#define MP_TEST_PLUGIN_SERVICE u"SDPTestPluginService"

MP_API mp_server *RegisterServer(const mp_char *name, uint32_t nameLength, mp_on_connect onConnect, mp_on_message onMessage);
MP_API MP_BOOL UnregisterServer(mp_server **server);
MP_API MP_BOOL GetPortNumberServer(mp_server *server, uint16_t *port);
MP_API MP_BOOL StartServer(mp_server *server);
MP_API MP_BOOL StopServer(mp_server *server);
MP_API MP_BOOL SendToClient(mp_server *server, mp_conn *client, mp_message *message);

MP_API mp_client *RegisterClient(const mp_char *name, uint32_t nameLength);
MP_API MP_BOOL UnregisterClient(mp_client **client);
MP_API MP_BOOL ConnectClient(mp_client *client);
MP_API MP_BOOL DisconnectClient(mp_client *client);
MP_API MP_BOOL SendToServer(mp_client *client, mp_message *message);
/* Waits up to timeoutMs (-1: no limit) for the server's next message and puts it in message. */
MP_API MP_BOOL ReceiveFromServer(mp_client *client, mp_message *message, int32_t timeoutMs);

MP_API mp_message *AllocateMessage(int32_t type);
MP_API MP_BOOL FreeMessage(mp_message **message);
MP_API MP_BOOL GetMessageType(mp_message *message, int32_t *type);
MP_API MP_BOOL GetMessageLength(mp_message *message, uint32_t *length);
MP_API MP_BOOL GetMessageText(mp_message *message, mp_char *text, uint32_t maxTextLength, uint32_t *textLength);
MP_API MP_BOOL SetIntMessage(mp_message *message, const mp_char *name, uint32_t nameLength, int32_t value);
MP_API MP_BOOL SetStringMessage(mp_message *message, const mp_char *name, uint32_t nameLength, const mp_char *value, uint32_t valueLength);
MP_API MP_BOOL SetByteArrayMessage(mp_message *message, const mp_char *name, uint32_t nameLength, const uint8_t *value, uint32_t valueLength);
MP_API MP_BOOL ExistsValue(mp_message *message, const mp_char *name, uint32_t nameLength);
MP_API MP_BOOL GetValueSize(mp_message *message, const mp_char *name, uint32_t nameLength, uint32_t *size);
MP_API MP_BOOL GetIntMessage(mp_message *message, const mp_char *name, uint32_t nameLength, int32_t *value);
MP_API MP_BOOL GetStringMessage(mp_message *message, const mp_char *name, uint32_t nameLength, mp_char *value, uint32_t maxValueLength, uint32_t *valueLength);
MP_API MP_BOOL GetByteArrayMessage(mp_message *message, const mp_char *name, uint32_t nameLength, uint8_t *value, uint32_t maxValueLength, uint32_t *valueLength);

#endif
