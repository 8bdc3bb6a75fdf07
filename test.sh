#!/usr/bin/env bash
# Builds everything and runs all tests (under Mono). Needs: mono-complete; rabbitmq-server running for the queue tests.
set -euo pipefail
cd "$(dirname "$0")"
bash install/register.sh
dotnet build Welbeza.sln -nologo -v q
export MONO_IOMAP=all
export MONO_MESSAGING_PROVIDER=Mono.Messaging.RabbitMQ.RabbitMQMessagingProvider,Mono.Messaging.RabbitMQ
dotnet test Welbeza.sln --no-build -nologo
